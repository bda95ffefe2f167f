/*
 * Language picker listing the languages found by LanguageListRetriever. Changing the selection
 * writes the chosen DLL name into the shared Settings object, rebuilds the resource reader and
 * relabels the dialog at once. OK clears FirstStart and saves the settings.
 */
namespace VirtualPhotoOrganizer.Dialogs
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using VirtualPhotoOrganizer.Util;
	
	internal class ChooseLanguageDialog : System.Windows.Forms.Form
	{
		private Label lbChooseLang;
		private ComboBox cbLang;
		private Settings Settings;
		private Button bOK;
		private LanguageListRetriever.LangDllItem[] Languages;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The passed Settings object is changed in place, both on each selection and on OK.
		/// </summary>
		public ChooseLanguageDialog(Settings settings)
		{
			InitializeComponent();
			Settings = settings;
			LoadStrings();

			GetLanguageList();
		}

		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void LoadStrings()
		{
			Text = VpoResourceManager.GetString("ChooseLangTitle");
			lbChooseLang.Text = VpoResourceManager.GetString("ChooseLang");
			bOK.Text = VpoResourceManager.GetString("OK");
		}

		private void GetLanguageList()
		{
			LanguageListRetriever llr = new LanguageListRetriever();
			Languages = llr.Languages;
			for (int i=0;i<Languages.Length;i++)
			{
				// Items are added in the same order as Languages, so a combo box index picks the
				// matching entry directly.
				cbLang.Items.Add(Languages[i].LangName);
			}
			cbLang.SelectedIndex = 0;

			for (int i=0;i<cbLang.Items.Count;i++)
			{
				if (Languages[i].DllName == Settings.Language)
				{
					cbLang.SelectedIndex = i;
				}
			}
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lbChooseLang = new System.Windows.Forms.Label();
			this.cbLang = new System.Windows.Forms.ComboBox();
			this.bOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lbChooseLang
			// 
			this.lbChooseLang.Location = new System.Drawing.Point(16, 16);
			this.lbChooseLang.Name = "lbChooseLang";
			this.lbChooseLang.Size = new System.Drawing.Size(264, 16);
			this.lbChooseLang.TabIndex = 0;
			this.lbChooseLang.Text = "Please choose your desired language:";
			// 
			// cbLang
			// 
			this.cbLang.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbLang.Location = new System.Drawing.Point(40, 40);
			this.cbLang.Name = "cbLang";
			this.cbLang.Size = new System.Drawing.Size(232, 21);
			this.cbLang.TabIndex = 1;
			this.cbLang.Text = "comboBox1";
			this.cbLang.SelectedIndexChanged += new System.EventHandler(this.cbLang_SelectedIndexChanged);
			// 
			// bOK
			// 
			this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.bOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bOK.Location = new System.Drawing.Point(112, 72);
			this.bOK.Name = "bOK";
			this.bOK.TabIndex = 0;
			this.bOK.Text = "OK";
			this.bOK.Click += new System.EventHandler(this.bOK_Click);
			// 
			// ChooseLanguageDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(294, 130);
			this.ControlBox = false;
			this.Controls.Add(this.bOK);
			this.Controls.Add(this.cbLang);
			this.Controls.Add(this.lbChooseLang);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(300, 136);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(300, 136);
			this.Name = "ChooseLanguageDialog";
			this.Text = "ChooseLanguageDialog";
			this.ResumeLayout(false);

		}
		#endregion

		private void bOK_Click(object sender, System.EventArgs e)
		{
			Settings.FirstStart = false;
			Settings.Language = Languages[cbLang.SelectedIndex].DllName;
			Settings.SaveSettings();
		}

		private void cbLang_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The dialog shows the chosen language; it is saved only by OK.
			Settings.Language = Languages[cbLang.SelectedIndex].DllName;
			// The reader is rebuilt before LoadStrings, which fetches every label through
			// VpoResourceManager.
			VpoResourceManager.CreateLangReader();
			LoadStrings();
			Refresh();
		}
	}
}
