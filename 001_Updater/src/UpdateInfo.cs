/*
 * Loads the update document from a URL or path and reads its document-level pre and post messages
 * and code. Any load failure leaves RootNode null; RemoteFileInfo then reports no update, and both
 * step methods do nothing. Flags let each step set run at most once per instance, even when many
 * files share it.
 */
using System;
using System.Xml;
using System.Windows.Forms;

namespace Updater
{
	internal class UpdateInfo
	{
		public string Url {get {return _Url;}}
		public XmlNode RootNode {get{return _RootNode;}}
		
		string _Url;
		string PreMessage;
		string PreCode;
		bool PreExecuted;
		string PostMessage;
		string PostCode;
		bool PostExecuted;
		XmlNode _RootNode;
		string[] PreCodeRefs;
		string[] PostCodeRefs;
		
		public UpdateInfo(string url)
		{
			_Url = url;
			PreExecuted = false;
			PostExecuted = false;

			XmlTextReader xmlReader = null;
			try
			{
				xmlReader = new XmlTextReader(url);
				// With no resolver set, external resources that the document refers to are not
				// fetched.
				xmlReader.XmlResolver = null;
				XmlDocument initDoc = new XmlDocument();
				initDoc.XmlResolver = null;
				initDoc.Load(xmlReader);
				_RootNode = initDoc.DocumentElement;
				xmlReader.Close();
				
				InitializeFields();
			}
			catch
			{
				if(xmlReader != null)
					xmlReader.Close();
				_RootNode = null;
			}
		}
		
		void InitializeFields()
		{
			XmlNode tempNode = _RootNode.SelectSingleNode("PreMessage");
			
			if(tempNode != null)
				PreMessage = tempNode.InnerText;
			
			tempNode = _RootNode.SelectSingleNode("PreCode");
			
			if(tempNode != null)
			{
				PreCode = tempNode.InnerText;
				if(tempNode.Attributes.Count > 0)
				{
					PreCodeRefs = new String[tempNode.Attributes.Count];
					for(int i = 0; i < tempNode.Attributes.Count; i++)
						PreCodeRefs[i] = tempNode.Attributes[i].Value;
				}
			}
			
			tempNode = _RootNode.SelectSingleNode("PostMessage");
			
			if(tempNode != null)
				PostMessage = tempNode.InnerText;
			
			tempNode = _RootNode.SelectSingleNode("PostCode");
			
			if(tempNode != null)
			{
				PostCode = tempNode.InnerText;
				
				if(tempNode.Attributes.Count > 0)
				{
					PostCodeRefs = new String[tempNode.Attributes.Count];
					for(int i = 0; i < tempNode.Attributes.Count; i++)
						PostCodeRefs[i] = tempNode.Attributes[i].Value;
				}
			}
		}

		public void DoPreSteps()
		{
			if(PreExecuted)
				return;
			
			if(_RootNode == null)
				return;
			
			if(PreMessage != null)
				if(PreMessage.Length != 0)
					MessageBox.Show(PreMessage);
			
			if(PreCode != null)
			{
				if(PreCode.Length != 0)
				{
					// No RemoteFileInfo is passed, because this code belongs to the whole document
					// and not to one file.
					CodeExecutor cx = new CodeExecutor(PreCode, PreCodeRefs, null);
					cx.ExecuteCode();
				}
			}
			
			// The flag is set only after the message and code have run, so an exception from them
			// leaves it false.
			PreExecuted = true;
		}
		
		public void DoPostSteps()
		{
			if(PostExecuted)
				return;
			
			if(_RootNode == null)
				return;
			
			if(PostMessage != null)
				if(PostMessage.Length != 0)
					MessageBox.Show(PostMessage);
			
			if(PostCode != null)
			{
				if(PostCode.Length != 0)
				{
					CodeExecutor cx = new CodeExecutor(PostCode, PostCodeRefs, null);
					cx.ExecuteCode();
				}
			}
			
			PostExecuted = true;
		}
	}
}
