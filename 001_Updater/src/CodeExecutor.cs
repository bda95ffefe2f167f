/*
 * Compiles a C# script at run time into an in-memory assembly and runs it. The script can read the
 * updater's own version and one update item's settings, which are supplied as generated static
 * classes. The constructor splits off the script's leading directives and wraps the rest in
 * namespace UpdaterCode, after the generated UpdaterVersion and UpdateItem classes. It then
 * compiles and keeps any failure as text. ExecuteCode creates UpdaterCode.MainClass and calls its
 * Main; its out overload then reads back the UpdateItem fields the script may have changed.
 * Compiler error lines are shifted back by HeaderLines so they match the script as written.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.CSharp;
using System.CodeDom.Compiler;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;

namespace Updater
{
    class CodeExecutor
    {
        const string SYSTEM_DLL = "System.dll";

        /// <summary>
        /// Stays null when compilation failed, in which case CompileErrors holds the reason.
        /// </summary>
        Assembly asm;
        const string NAMESPACE = "namespace UpdaterCode\n{\n";
        /// <summary>
        /// Set only when the build in the constructor threw; both ExecuteCode overloads test it
        /// before touching asm.
        /// </summary>
        string CompileErrors;
        int HeaderLines; // lines put between the using block and the script's code

        /// <summary>
        /// Cached in a static field, so the executable's version info is read once and shared by
        /// every instance.
        /// </summary>
        private static string _UpdaterVersionClass;

        /// <summary>
        /// Plain holder for the UpdateItem values read back after the script's Main has run.
        /// </summary>
        internal class ModifiedValues
        {
            private bool _DownloadUpdate;
            private string _DownloadURL;
            private string _DownloadPath;
            private string _ArchiveType;
            private string _Hash;
            private string _ExtractionDir;

            public bool DownloadUpdate
            {
                get { return _DownloadUpdate; }
                set { _DownloadUpdate = value; }
            }

            public string DownloadURL
            {
                get { return _DownloadURL; }
                set { _DownloadURL = value; }
            }

            public string DownloadPath
            {
                get { return _DownloadPath; }
                set { _DownloadPath = value; }
            }

            public string ArchiveType
            {
                get { return _ArchiveType; }
                set { _ArchiveType = value; }
            }

            public string Hash
            {
                get { return _Hash; }
                set { _Hash = value; }
            }

            public string ExtractionDir
            {
                get { return _ExtractionDir; }
                set { _ExtractionDir = value; }
            }
        }

        /// <summary>
        /// A bad script does not throw here; its errors only surface when ExecuteCode is called. A
        /// null rInfo leaves out the UpdateItem class.
        /// </summary>
        public CodeExecutor(string code, string[] asmRefs, RemoteFileInfo rInfo)
        {
            string complete = GetUsingBlock(ref code);
            // An empty using block still counts as one line, the line on which the namespace
            // header then starts.
            int usingLines = complete.Split('\n').Length;
            complete += NAMESPACE;
            complete += UpdaterVersionClass;
            complete += GetUpdateItemClass(rInfo);
            HeaderLines = complete.Split('\n').Length - usingLines;
            complete += code;
            complete += "}";

            try
            {
                asm = this.BuildAssembly(complete, asmRefs);
            }
            catch (Exception ex)
            {
                CompileErrors = ex.Message;
            }
        }

        /// <summary>
        /// Compiles a library with System.dll plus any extra references. Rather than returning on
        /// errors, it throws one Exception whose message lists them all.
        /// </summary>
        private Assembly BuildAssembly(string code, string[] asmRefs)
        {
            CSharpCodeProvider objCSharpCodePrivoder = new CSharpCodeProvider();
            ICodeCompiler objICodeCompiler = objCSharpCodePrivoder.CreateCompiler();

            CompilerParameters cp = new CompilerParameters();

            // Generate a class library instead of 
            // an executable.
            cp.GenerateExecutable = false;

            // Keep the assembly in memory.
            cp.GenerateInMemory = true;

            cp.ReferencedAssemblies.Add(SYSTEM_DLL);
            if (asmRefs != null)
                cp.ReferencedAssemblies.AddRange(asmRefs);

            // Compile the Assembly
            CompilerResults cr = objICodeCompiler.CompileAssemblyFromSource(cp, code);
            if (cr.Errors.HasErrors)
            {
                StringBuilder errors = new StringBuilder("Compiler Errors :\r\n");

                foreach (CompilerError err in cr.Errors)
                {
                    // Subtracting HeaderLines maps each compiled line back to the script's own
                    // numbering.
                    errors.AppendFormat("Line {0},{1}\t: {2}\n",
                           err.Line - HeaderLines, err.Column, err.ErrorText);
                }

                throw new Exception(errors.ToString());
            }
            return cr.CompiledAssembly;
        }


        /// <summary>
        /// The script must declare a class MainClass, which lands in UpdaterCode. That class needs
        /// a public parameterless constructor and a public Main taking no arguments. Main's return
        /// value is passed back, null for void. On compile errors the text is shown in a message
        /// box and nothing runs.
        /// </summary>
        public object ExecuteCode()
        {
            if (CompileErrors != null)
            {
                MessageBox.Show(CompileErrors);
                return null;
            }

            object instance = asm.CreateInstance("UpdaterCode.MainClass");
            Type oType = instance.GetType();

            MethodInfo mi = oType.GetMethod("Main");

            return mi.Invoke(instance, null);
        }

        /// <summary>
        /// Method executes code and returns changed UpdateItem variables.
        /// </summary>
        /// <param name="modVals">Modified values upon execution</param>
        public object ExecuteCode(out ModifiedValues modVals)
        {
            // Assigned before the error check so the out value is always set; after a compile
            // error it keeps its defaults, false and nulls.
            modVals = new ModifiedValues();
            if (CompileErrors != null)
            {
                MessageBox.Show(CompileErrors);
                return null;
            }

            object instance = asm.CreateInstance("UpdaterCode.MainClass");
            Type oType = instance.GetType();

            MethodInfo mi = oType.GetMethod("Main");

            object res = mi.Invoke(instance, null);

            // get modvals
            Type uItem = asm.GetType("UpdaterCode.UpdateItem");
            // These static getters return whatever the script's Main left in the generated fields.
            // This needs an executor built with a non-null RemoteFileInfo, since otherwise no
            // UpdateItem class exists.
            modVals.DownloadUpdate = (bool)uItem.GetMethod("GetDownloadUpdate").Invoke(null, null);
            modVals.DownloadURL = (string)uItem.GetMethod("GetDownloadURL").Invoke(null, null);
            modVals.DownloadPath = (string)uItem.GetMethod("GetDownloadPath").Invoke(null, null);
            modVals.ArchiveType = (string)uItem.GetMethod("GetArchiveType").Invoke(null, null);
            modVals.Hash = (string)uItem.GetMethod("GetArchiveHash").Invoke(null, null);
            modVals.ExtractionDir = (string)uItem.GetMethod("GetExtractionDir").Invoke(null, null);

            return res;
        }

        /// <summary>
        /// Fills the static cache on first read; every later read, from any instance, returns that
        /// same text.
        /// </summary>
        internal string UpdaterVersionClass
        {
            get
            {
                if (_UpdaterVersionClass == null)
                {
                    _UpdaterVersionClass = GetUpdaterVersionInfo();
                }
                return _UpdaterVersionClass;
            }
        }

        /// <summary>
        /// Everything up to and including the last ';' before the first '{' is returned and removed
        /// from code through the ref parameter. Example: for "using System;\nusing
        /// System.IO;\nclass MainClass {" the block ends after "System.IO;" and code keeps "\nclass
        /// MainClass {". If there is no '{', the '{' is at index 0, or no ';' precedes it, code is
        /// unchanged and "" is returned.
        /// </summary>
        private string GetUsingBlock(ref string code)
        {
            int start = code.IndexOf('{');

            int position;
            if (start > 0)
            {
                for (position = start; position >= 0; position--)
                {
                    if (code[position] == ';') break;
                }
                if (position > 0)
                {
                    // The pre-increment turns the index of ';' into a length, so the ';' stays
                    // with the using block.
                    string usingblock = code.Substring(0, ++position);
                    code = code.Remove(0, position);
                    return usingblock;
                }
            }

            return "";
        }

        /// <summary>
        /// Gives the script Major, Minor, Build and Revision from the running executable's file
        /// version, and UpdaterPath from its startup folder.
        /// </summary>
        private string GetUpdaterVersionInfo()
        {
            FileVersionInfo updVersion = FileVersionInfo.GetVersionInfo(Application.ExecutablePath);

            StringBuilder code = new StringBuilder();

            code.Append("class UpdaterVersion\n{\n");

            code.Append("public static string UpdaterPath = @\"");
            code.Append(EscapeVerbatimLiteral(Application.StartupPath));
            code.Append("\";\n");

            code.Append("public static int Major = ");
            code.Append(updVersion.FileMajorPart.ToString());
            code.Append(";\n");

            code.Append("public static int Minor = ");
            code.Append(updVersion.FileMinorPart.ToString());
            code.Append(";\n");

            code.Append("public static int Build = ");
            code.Append(updVersion.FileBuildPart.ToString());
            code.Append(";\n");

            code.Append("public static int Revision = ");
            code.Append(updVersion.FilePrivatePart.ToString());
            code.Append(";\n");

            code.Append("}\n");

            return code.ToString();
        }

        /// <summary>
        /// Version fields come from the local file at rInfo.LocalInfo.Path. The remote download
        /// settings become mutable static fields the script may change, with static getters that
        /// ExecuteCode reads by reflection.
        /// </summary>
        private string GetUpdateItemClass(RemoteFileInfo rInfo)
        {
            if (rInfo == null) return "";

            FileVersionInfo updVersion = FileVersionInfo.GetVersionInfo(rInfo.LocalInfo.Path);

            StringBuilder code = new StringBuilder();

            code.Append("class UpdateItem\n{\n");

            code.Append("public static int Major = ");
            code.Append(updVersion.FileMajorPart.ToString());
            code.Append(";\n");

            code.Append("public static int Minor = ");
            code.Append(updVersion.FileMinorPart.ToString());
            code.Append(";\n");

            code.Append("public static int Build = ");
            code.Append(updVersion.FileBuildPart.ToString());
            code.Append(";\n");

            code.Append("public static int Revision = ");
            code.Append(updVersion.FilePrivatePart.ToString());
            code.Append(";\n");

            // set newly initialised values
            code.Append("public static bool DownloadUpdate = true;\n");

            code.Append("public static string DownloadURL = \"");
            code.Append(EscapeRegularLiteral(rInfo.DownloadURL));
            code.Append("\";\n");

            // Paths go into verbatim literals, so backslashes stay as written. URL, archive type
            // and hash use regular literals and need full escaping.
            code.Append("public static string DownloadPath = @\"");
            code.Append(EscapeVerbatimLiteral(rInfo.DownloadPath));
            code.Append("\";\n");

            code.Append("public static string ArchiveType = \"");
            code.Append(EscapeRegularLiteral(rInfo.ArchiveType));
            code.Append("\";\n");

            code.Append("public static string ArchiveHash = \"");
            code.Append(EscapeRegularLiteral(rInfo.Hash));
            code.Append("\";\n");

            code.Append("public static string ExtractionDir = @\"");
            code.Append(EscapeVerbatimLiteral(rInfo.LocalInfo.ExtractionDir));
            code.Append("\";\n");

            // method to return initialised values
            code.Append("public static bool GetDownloadUpdate() { return DownloadUpdate; }");
            code.Append("\npublic static string GetDownloadURL() { return DownloadURL; }");
            code.Append("\npublic static string GetDownloadPath() { return DownloadPath; }");
            code.Append("\npublic static string GetArchiveType() { return ArchiveType; }");
            code.Append("\npublic static string GetArchiveHash() { return ArchiveHash; }");
            code.Append("\npublic static string GetExtractionDir() { return ExtractionDir; }");

            code.Append("\n}\n");

            return code.ToString();
        }

        /// <summary>
        /// Verbatim strings only need quotes doubled, so C:\a"b becomes C:\a""b. Null becomes an
        /// empty literal.
        /// </summary>
        private static string EscapeVerbatimLiteral(string value)
        {
            if (value == null) return "";
            return value.Replace("\"", "\"\"");
        }

        /// <summary>
        /// Keeps quotes, backslashes and line breaks in the value from ending the literal early or
        /// breaking compilation. Null becomes an empty literal.
        /// </summary>
        private static string EscapeRegularLiteral(string value)
        {
            if (value == null) return "";
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\0': sb.Append("\\0"); break;
                    default:
                        if (char.IsControl(c) || c == '\u2028' || c == '\u2029')
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
