using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.BZip2;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.CSharp;
using Updater;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The updater's wizard and update check on files in a temporary folder, served by file:// and by a
	/// small HTTP server on 127.0.0.1. The wizard is mostly built but not shown; its handlers
	/// are called as the form calls them. A message box that a case asks for is answered
	/// (Answer); paths that end the process run in a process of their own.
	/// </summary>
	public class UpdaterTests : IDisposable
	{
		/// <summary>
		/// Static, so it is compiled once per test run and shared by every instance; Local copies
		/// it for each use.
		/// </summary>
		static string versioned; // an assembly with file version 1.2.3.4
		readonly string dir;
		HttpListener http;
		/// <summary>
		/// Wizards made by Start, which Dispose disposes.
		/// </summary>
		readonly System.Collections.Generic.List<Form> forms = new System.Collections.Generic.List<Form>();

		public UpdaterTests()
		{
			dir = Path.Combine(Path.GetTempPath(), "updtest" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// Only the first instance compiles; the assertion stops the run there if the source
			// does not compile.
			if (versioned == null)
			{
				string path = Path.Combine(Path.GetTempPath(), "updtest-v1234.dll");
				CompilerParameters cp = new CompilerParameters();
				cp.OutputAssembly = path;
				CompilerResults cr = new CSharpCodeProvider().CompileAssemblyFromSource(cp,
					"[assembly: System.Reflection.AssemblyFileVersion(\"1.2.3.4\")] class V {}");
				Assert.False(cr.Errors.HasErrors);
				versioned = path;
			}
		}

		public void Dispose()
		{
			if (http != null) http.Close();
			foreach (Form f in forms) f.Dispose();
			Directory.Delete(dir, true);
		}

		// ---- helpers ----

		string Local(string name)
		{
			// Overwrites any earlier copy; a name with a folder, such as "app/a.dll", needs that
			// folder to exist already.
			string path = Path.Combine(dir, name);
			File.Copy(versioned, path, true);
			return path;
		}

		string FileUrl(string name) { return new Uri(Path.Combine(dir, name)).AbsoluteUri; }

		/// <summary>Serves the temporary folder over HTTP; returns the base URL.</summary>
		string Serve()
		{
			// Port 0 makes the system pick a free port, which the probe gives back so the
			// HttpListener can bind it.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			http = new HttpListener();
			http.Prefixes.Add("http://127.0.0.1:" + port + "/");
			http.Start();
			HttpListener l = http;
			new Thread(delegate()
			{
				try
				{
					while (true)
					{
						// Once Dispose closes the listener, GetContext throws and the empty catch
						// ends the thread; being a background thread, it never keeps the process
						// alive.
						HttpListenerContext c = l.GetContext();
						// The URL path maps into the folder, so /pkg.bin serves dir/pkg.bin and
						// any other file gets 404.
						string f = Path.Combine(dir, c.Request.Url.AbsolutePath.TrimStart('/'));
						if (File.Exists(f))
						{
							byte[] b = File.ReadAllBytes(f);
							c.Response.ContentLength64 = b.Length;
							c.Response.OutputStream.Write(b, 0, b.Length);
						}
						else
							c.Response.StatusCode = 404;
						c.Response.Close();
					}
				}
				catch { }
			}) { IsBackground = true }.Start();
			return "http://127.0.0.1:" + port + "/";
		}

		static string Md5(string path)
		{
			// Hex without hyphens: BitConverter gives "AB-CD-…", which becomes "ABCD…".
			using (var md5 = System.Security.Cryptography.MD5.Create())
			using (FileStream fs = File.OpenRead(path))
				return BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "");
		}

		static string Node(string name, string version, string url, string hash, string type, string extra = "")
		{
			// version is inserted as raw attribute text, size is always "2 KB", and extra goes
			// inside the File element, as PreCode and PostCode do.
			return "<File name='" + name + "'><Version " + version + " /><Download url='" + url + "' hash='" + hash +
				"' size='2 KB' type='" + type + "' />" + extra + "</File>";
		}

		string Describe(string body)
		{
			// Always overwrites dir/update.xml, so each test describes all of its files in one
			// call.
			File.WriteAllText(Path.Combine(dir, "update.xml"), "<?xml version='1.0'?><Update>" + body + "</Update>");
			return FileUrl("update.xml");
		}

		/// <summary>Writes Updater.xml naming the local files, each described by updateFile.</summary>
		string Config(string updateFile, params string[] names)
		{
			StringBuilder sb = new StringBuilder("<?xml version='1.0'?><Updater>");
			foreach (string n in names)
				sb.Append("<File name='" + n + "' path='" + Local(n) + "' updatefile='" + updateFile + "' />");
			string path = Path.Combine(dir, "Updater.xml");
			File.WriteAllText(path, sb.Append("</Updater>").ToString());
			return path;
		}

		static object Field(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
		}

		static object Call(object o, string name, params object[] args)
		{
			// Finds a method by name alone among the non-public instance methods and invokes it.
			return o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
		}

		WizardUpdater Start(string config)
		{
			// Wizard is static so that the cancel process, which has no test instance, can use it;
			// Start also registers the wizard for disposal.
			WizardUpdater w = Wizard(config);
			forms.Add(w);
			return w;
		}

		/// <summary>Starts as Main does with the given Updater.xml and runs the check that
		/// the wizard's first activation runs.</summary>
		static WizardUpdater Wizard(string config)
		{
			General g = new General();
			// Updatefile is set before InitializeUpdateItems, which builds the items from it.
			typeof(General).GetField("Updatefile", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(g, config);
			g.InitializeUpdateItems(true);
			WizardUpdater w = new WizardUpdater(Point.Empty, g);
			// The wizard's list is filled by its Activated handler, so it is called here directly
			// instead of showing the form.
			Call(w, "WizardUpdater_Activated", w, EventArgs.Empty);
			return w;
		}

		/// <summary>Answers the next message box on this thread with the given button.</summary>
		static void Answer(DialogResult answer)
		{
			// Runs on this thread's message loop and answers the first open form that is not the
			// wizard; the timer is disposed after that one answer.
			System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
			t.Interval = 100;
			t.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
					if (!(f is WizardUpdater)) { t.Dispose(); f.DialogResult = answer; return; }
			};
			t.Start();
		}

		static ListView.ListViewItemCollection Items(WizardUpdater w) { return ((ListView)Field(w, "lvItems")).Items; }

		/// <summary>Next, as far as the first ticked item: the wizard's Cancel flag stops
		/// PerformUpdate and ExtractFiles there, before the closing MessageBoxes.</summary>
		static void NextFirstTicked(WizardUpdater w, bool extract)
		{
			// Cancel is set before bNext_Click, so the click stops where the summary above says.
			w.GetType().GetField("Cancel", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(w, true);
			Call(w, "bNext_Click", w, EventArgs.Empty);
			if (extract) Call(w, "ExtractFiles", 1);
		}

		static byte[] Data = Encoding.ASCII.GetBytes("new version of the file");

		static void MakeArchive(string type, string path, string entry, byte[] data)
		{
			Stream s = File.Create(path);
			// Streams are layered from the file outwards: "tar/gz" is file → GZip → Tar, while
			// "gzip" and "bzip2" compress the bytes themselves.
			if (type == "gzip" || type == "tar/gz") s = new GZipOutputStream(s);
			if (type == "bzip2" || type == "tar/bz2") s = new BZip2OutputStream(s);
			if (type == "zip")
			{
				ZipOutputStream z = new ZipOutputStream(s);
				z.PutNextEntry(new ZipEntry(entry));
				z.Write(data, 0, data.Length);
				z.Close();
			}
			else if (type.StartsWith("tar"))
			{
				TarOutputStream t = new TarOutputStream(s, Encoding.UTF8);
				TarEntry e = TarEntry.CreateTarEntry(entry);
				// The tar header records the size, so Size is set before PutNextEntry.
				e.Size = data.Length;
				t.PutNextEntry(e);
				t.Write(data, 0, data.Length);
				t.CloseEntry();
				t.Close();
			}
			else
			{
				// "none", "rar" and "" write the bytes as they are; closing the outermost stream
				// closes the layers below it.
				s.Write(data, 0, data.Length);
				s.Close();
			}
		}

		// ---- tests ----

		[Fact]
		public void StartListsEachFileWithANewerVersion()
		{
			string desc = Describe(
				Node("a.dll", "major='1' minor='3'", "x", "", "none") +
				Node("b.dll", "major='1' minor='2'", "x", "", "none") +
				Node("c.dll", "major='1' minor='2' build='3' revision='5'", "x", "", "none"));
			WizardUpdater w = Start(Config(desc, "a.dll", "b.dll", "c.dll"));

			ListView.ListViewItemCollection items = Items(w);
			Assert.Equal(2, items.Count);
			Assert.Equal(new[] { "a.dll", "1.3", "2 KB" }, new[] { items[0].Text, items[0].SubItems[1].Text, items[0].SubItems[2].Text });
			Assert.Equal(new[] { "c.dll", "1.2.3.5" }, new[] { items[1].Text, items[1].SubItems[1].Text });
			Assert.True(items[0].Checked && items[1].Checked);
			Assert.True(((Button)Field(w, "bNext")).Enabled);
			Assert.Equal(Path.Combine(dir, "a.dll"), ((RemoteFileInfo)items[0].Tag).LocalInfo.Path);
			// a path with a leading \ is in the updater's folder
			string exe = Path.GetFileName(Application.ExecutablePath);
			// A path with a leading backslash resolves to the updater's folder.
			Assert.Equal(Path.Combine(Application.StartupPath, exe), new UpdateItem(exe, "\\" + exe, desc, true).Path);
			// CleanUp removes each item's temporary download file.
			foreach (ListViewItem i in items) ((RemoteFileInfo)i.Tag).CleanUp();
		}

		[Fact]
		public void NextDownloadsTickedItemsOverHttpAndChecksTheHash()
		{
			string url = Serve();
			File.WriteAllBytes(Path.Combine(dir, "pkg.bin"), Data);
			string hash = Md5(Path.Combine(dir, "pkg.bin"));
			Describe(Node("a.dll", "major='2' minor='0'", url + "pkg.bin", "", "none") +
				Node("b.dll", "major='2' minor='0'", url + "pkg.bin", hash, "none"));
			WizardUpdater w = Start(Config(url + "update.xml", "a.dll", "b.dll"));
			ListView.ListViewItemCollection items = Items(w);
			// a is unticked, so only b is downloaded; b's hash is the served file's MD5, and a's
			// empty hash is never checked.
			items[0].Checked = false;

			NextFirstTicked(w, false);

			RemoteFileInfo a = (RemoteFileInfo)items[0].Tag, b = (RemoteFileInfo)items[1].Tag;
			Assert.False(a.Downloaded);
			Assert.Equal(-1, items[0].ImageIndex);
			// a's temporary download file exists but stays empty.
			Assert.Equal(0, new FileInfo(a.DownloadPath).Length);
			Assert.True(b.Downloaded);
			// ImageIndex 0 marks success, -1 no state, and 1 failure, as the wrong-hash test
			// shows.
			Assert.Equal(0, items[1].ImageIndex);
			Assert.Equal(Data, File.ReadAllBytes(b.DownloadPath));
			Assert.False(((Button)Field(w, "bNext")).Enabled); // a second click cannot start it again
			a.CleanUp(); b.CleanUp();
		}

		[Fact]
		public void NextExtractsTheDownloadIntoTheFilesFolder()
		{
			MakeArchive("zip", Path.Combine(dir, "pkg.zip"), "sub/readme.txt", Data);
			string desc = Describe(Node("a.dll", "major='2' minor='0'", FileUrl("pkg.zip"), Md5(Path.Combine(dir, "pkg.zip")), "zip"));
			WizardUpdater w = Start(Config(desc, "a.dll"));
			RemoteFileInfo r = (RemoteFileInfo)Items(w)[0].Tag;

			NextFirstTicked(w, true);

			// The entry sub/readme.txt lands in a.dll's folder, and the downloaded archive is
			// removed afterwards.
			Assert.Equal(Data, File.ReadAllBytes(Path.Combine(dir, "sub", "readme.txt")));
			Assert.Equal(0, Items(w)[0].ImageIndex);
			Assert.False(File.Exists(r.DownloadPath));
		}

		[Fact]
		public void PreCodeChangesTheDownloadAndPostCodeRuns()
		{
			File.WriteAllBytes(Path.Combine(dir, "right.bin"), Data);
			string log = Path.Combine(dir, "log.txt");
			string pre = "class MainClass { public void Main() { UpdateItem.DownloadURL = \"" + FileUrl("right.bin") + "\"; } }";
			string post = "using System.IO;\nclass MainClass { public void Main() { File.AppendAllText(@\"" + log +
				"\", \"{0} \" + UpdateItem.Major + \".\" + UpdateItem.Minor + \" \" + (UpdaterVersion.UpdaterPath.Length > 0) + \"\\n\"); } }";
			string global = "<PreCode>class MainClass { public void Main() { System.IO.File.AppendAllText(@\"" + log + "\", \"global pre\\n\"); } }</PreCode>" +
				"<PostCode>class MainClass { public void Main() { System.IO.File.AppendAllText(@\"" + log + "\", \"global post\\n\"); } }</PostCode>";
			// The description points at missing.bin; only the per-file PreCode, which sets
			// DownloadURL to right.bin, lets the hash check pass.
			string desc = Describe(global + Node("a.dll", "major='2' minor='0'", FileUrl("missing.bin"), Md5(Path.Combine(dir, "right.bin")), "none",
				"<PreCode>" + pre + "</PreCode><PostCode>" + post.Replace("{0}", "file post") + "</PostCode>"));
			WizardUpdater w = Start(Config(desc, "a.dll"));
			// The new URL is already in place after the first check, so PreCode runs during the
			// check, before any download.
			Assert.Equal(FileUrl("right.bin"), ((RemoteFileInfo)Items(w)[0].Tag).DownloadURL);

			NextFirstTicked(w, true);

			Assert.Equal(0, Items(w)[0].ImageIndex);
			// Global pre, then the file's post, then global post; UpdateItem's 1.2 is the local
			// file's major and minor, not the remote 2.0.
			Assert.Equal("global pre\nfile post 1.2 True\nglobal post\n", File.ReadAllText(log));
		}

		[Fact]
		public void CancelStopsTheDownloadRemovesTheTemporaryFilesAndEndsTheUpdater()
		{
			// 20000 zero bytes for each of the two items.
			File.WriteAllBytes(Path.Combine(dir, "big.bin"), new byte[20000]);
			string desc = Describe(Node("a.dll", "major='2' minor='0'", FileUrl("big.bin"), "", "none") +
				Node("b.dll", "major='2' minor='0'", FileUrl("big.bin"), "", "none"));
			string config = Config(desc, "a.dll", "b.dll");

			// The close box asks too; No keeps the wizard open.
			WizardUpdater w = Start(config);
			// The wizard is shown and the No answer set up before Close, because the close box
			// asks for confirmation first.
			w.Show();
			Answer(DialogResult.No);
			w.Close();
			Assert.True(w.Visible && !w.IsDisposed);
			foreach (ListViewItem i in Items(w)) ((RemoteFileInfo)i.Tag).CleanUp();

			// A confirmed Cancel ends the updater's process, so the wizard runs in one of its own.
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cancelwizard.exe");
			// The executable references this test assembly and runs CancelDuringDownload through
			// reflection, passing on the config path.
			CompilerParameters cp = new CompilerParameters(new[] { typeof(UpdaterTests).Assembly.Location }, exe);
			cp.GenerateExecutable = true;
			Assert.False(new CSharpCodeProvider().CompileAssemblyFromSource(cp,
				"class P { static void Main(string[] a) { typeof(Tests.UpdaterTests).GetMethod(\"CancelDuringDownload\", " +
				"System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, a); } }").Errors.HasErrors);
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + exe + "\" \"" + config + "\"");
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			using (Process p = Process.Start(psi))
			{
				// The child prints both temporary paths first; the test waits 30 seconds at most
				// and kills a hung child.
				string a = p.StandardOutput.ReadLine(), b = p.StandardOutput.ReadLine();
				bool ended = p.WaitForExit(30000);
				if (!ended) p.Kill();
				Assert.True(ended);
				Assert.Equal(0, p.ExitCode);
				Assert.True(a != null && b != null);
				// Both temporary files are gone after the cancel, the unticked item's as well.
				Assert.False(File.Exists(a));
				Assert.False(File.Exists(b));
			}
		}

		/// <summary>The cancel test's updater process: the wizard's window runs as Main runs it, a download
		/// starts from it, and its first chunk cancels as the Cancel button does once the user
		/// confirms. Prints the temporary files of both items, the second one unticked.</summary>
		static void CancelDuringDownload(string config)
		{
			// The paths are printed before the download, so the parent has them even though the
			// process ends from inside the download.
			WizardUpdater w = Wizard(config);
			Items(w)[1].Checked = false;
			foreach (ListViewItem i in Items(w))
				Console.WriteLine(((RemoteFileInfo)i.Tag).DownloadPath);
			Downloader dl = new Downloader(w);
			// Invokes the private CancelOperationNow delegate on the first progress report, as a
			// confirmed Cancel does.
			dl.ProgressUpdate += delegate { ((Delegate)Field(w, "CancelOperationNow")).DynamicInvoke(); };
			// The download starts only once the window is shown, so it runs under
			// Application.Run's loop as in the real updater.
			w.Shown += delegate { dl.DownloadFile((RemoteFileInfo)Items(w)[0].Tag); };
			Application.Run(w);
		}

		[Fact]
		public void CheckForUpdatesTellsWhetherAnUpdateIsWaiting()
		{
			// b's build 4 beats the local build 3, so an update is waiting.
			string desc = Describe(Node("a.dll", "major='1' minor='2'", "x", "", "none") +
				Node("b.dll", "major='1' minor='2' build='4'", "x", "", "none"));
			Assert.True(new General().CheckForUpdates(false, Config(desc, "a.dll", "b.dll")));

			desc = Describe(Node("a.dll", "major='1' minor='2'", "x", "", "none") +
				Node("b.dll", "major='1' minor='2' build='3' revision='4'", "x", "", "none"));
			Assert.False(new General().CheckForUpdates(false, Config(desc, "a.dll", "b.dll")));

			// A listed file that is missing: the error is shown and the check fails, but the
			// caller (the organizer) is not ended.
			string config = Config(desc, "a.dll");
			// a.dll is listed but deleted; the OK answers the error box, and the
			// FileNotFoundException reaches the caller.
			File.Delete(Path.Combine(dir, "a.dll"));
			Answer(DialogResult.OK);
			Assert.Throws<FileNotFoundException>(() => new General().CheckForUpdates(false, config));
		}

		// ---- the rules ----

		/// <summary>The local file is 1.2.3.4; build and revision count only when given.</summary>
		[Theory]
		[InlineData("major='1' minor='3'", true)]
		[InlineData("major='2' minor='0'", true)]
		[InlineData("major='1' minor='2'", false)]
		[InlineData("major='1' minor='1' build='9' revision='9'", false)]
		[InlineData("major='1' minor='2' build=''", false)]
		[InlineData("major='1' minor='2' build='3'", false)]
		[InlineData("major='1' minor='2' build='4'", true)]
		[InlineData("major='1' minor='2' build='2' revision='9'", false)]
		[InlineData("major='1' minor='2' build='3' revision='5'", true)]
		[InlineData("major='1' minor='2' build='3' revision='4'", false)]
		[InlineData("major='0' minor='9' build='9' revision='9'", false)]
		public void VersionComparison(string version, bool newer)
		{
			UpdateItem ui = new UpdateItem("a.dll", Local("a.dll"), Describe(Node("a.dll", version, "x", "", "none")), true);
			ui.UpdateInfo = new UpdateInfo(ui.UpdateURL);
			RemoteFileInfo r = new RemoteFileInfo(ui, false);
			Assert.Equal(newer, r.NewVersion);
			r.CleanUp();
		}

		[Fact]
		public void WrongHashMarksTheItemFailed()
		{
			File.WriteAllBytes(Path.Combine(dir, "pkg.bin"), Data);
			// The hash given is not the served file's MD5, so the item is marked failed
			// (ImageIndex 1) and its extraction fails.
			string desc = Describe(Node("a.dll", "major='2' minor='0'", FileUrl("pkg.bin"), "0123456789abcdef0123456789abcdef", "none"));
			WizardUpdater w = Start(Config(desc, "a.dll"));

			NextFirstTicked(w, false);

			RemoteFileInfo r = (RemoteFileInfo)Items(w)[0].Tag;
			Assert.False(r.Downloaded);
			Assert.Equal(1, Items(w)[0].ImageIndex);
			Assert.False(r.ExtractFile());
			r.CleanUp();
		}

		/// <summary>Each archive type is unpacked into the local file's folder; gzip and bzip2
		/// hold the file itself, under the local file's name. "" stands for no type attribute.</summary>
		[Theory]
		[InlineData("zip")]
		[InlineData("gzip")]
		[InlineData("bzip2")]
		[InlineData("tar")]
		[InlineData("tar/gz")]
		[InlineData("tar/bz2")]
		[InlineData("none")]
		[InlineData("rar")]
		[InlineData("")]
		public void ExtractsEachArchiveType(string type)
		{
			string archive = Path.Combine(dir, "pkg");
			MakeArchive(type, archive, "a.dll", Data);
			// For the "" row the type attribute is removed entirely.
			string desc = Describe(Node("a.dll", "major='2' minor='0'", FileUrl("pkg"), Md5(archive), type).Replace(" type=''", ""));
			UpdateItem ui = new UpdateItem("a.dll", Local("a.dll"), desc, true);
			ui.UpdateInfo = new UpdateInfo(desc);
			RemoteFileInfo r = new RemoteFileInfo(ui, false);
			// The archive is copied to DownloadPath and Downloaded is set by hand, so no download
			// is needed.
			File.Copy(archive, r.DownloadPath, true);
			r.Downloaded = true;
			Assert.True(r.VerifyHash());

			// rar and a missing type are unknown, so ExtractFile reports false for them.
			bool known = type != "rar" && type.Length > 0;
			Assert.Equal(known, r.ExtractFile());
			// For "none", the download is not written over the local file, which stays the
			// compiled assembly; every other known type replaces it with Data.
			Assert.Equal(type != "none" && known, File.ReadAllBytes(ui.Path).Length == Data.Length);
			// After ExtractFile alone, the download is still there for known types and absent for
			// the unknown ones.
			Assert.Equal(known, File.Exists(r.DownloadPath));
			r.CleanUp();
		}

		[Fact]
		public void ZipEntryOutsideTheFolderIsSkipped()
		{
			string sub = Path.Combine(dir, "app");
			Directory.CreateDirectory(sub);
			string archive = Path.Combine(dir, "pkg.zip");
			using (ZipOutputStream z = new ZipOutputStream(File.Create(archive)))
			{
				foreach (string name in new[] { "../evil.txt", "good.txt" })
				{
					z.PutNextEntry(new ZipEntry(name));
					z.Write(Data, 0, Data.Length);
				}
			}
			string desc = Describe(Node("a.dll", "major='2' minor='0'", "x", "", "zip"));
			// The local file is dir/app/a.dll, so "../evil.txt" would resolve to dir/evil.txt,
			// above the folder.
			UpdateItem ui = new UpdateItem("a.dll", Local("app/a.dll"), desc, true);
			ui.UpdateInfo = new UpdateInfo(desc);
			RemoteFileInfo r = new RemoteFileInfo(ui, false);
			File.Copy(archive, r.DownloadPath, true);
			r.Downloaded = true;

			// Extraction still succeeds, writing good.txt into app and leaving the entry that
			// points above the folder unwritten.
			Assert.True(r.ExtractFile());
			Assert.True(File.Exists(Path.Combine(sub, "good.txt")));
			Assert.False(File.Exists(Path.Combine(dir, "evil.txt")));
			r.CleanUp();
		}
	}
}
