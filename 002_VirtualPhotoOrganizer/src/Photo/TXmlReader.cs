using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace VirtualPhotoOrganizer.Photo
{
	/// <summary>
	/// Reads the tag-based album files of older versions. Such a file holds several top-level
	/// elements and no single root, so it is no well-formed XML document; the tags are read here
	/// one by one instead.
	/// </summary>
	internal class TXmlReader
	{
		/// <summary>
		/// An element of the file: its tag, its text and its child elements.
		/// </summary>
		private class TNode
		{
			public string Name;
			public string Text = "";
			public List<TNode> Children = new List<TNode>();
		}

		private List<TNode> Nodes;

		/// <summary>
		/// Reads the whole file at path.
		/// </summary>
		/// <param name="path">path of the album file</param>
		public TXmlReader(string path)
		{
			string text = File.ReadAllText(path);
			int pos = 0;
			Nodes = ReadNodes(text, ref pos);
		}

		/// <summary>
		/// Reads the elements from pos up to the end tag that closes them (which is passed) or
		/// the end of the text. Declarations and comments are skipped.
		/// </summary>
		private static List<TNode> ReadNodes(string text, ref int pos)
		{
			List<TNode> nodes = new List<TNode>();

			while ((pos = text.IndexOf('<', pos)) >= 0)
			{
				if (string.CompareOrdinal(text, pos, "<!--", 0, 4) == 0)
				{
					pos = SkipPast(text, pos, "-->");
					continue;
				}
				if (pos + 1 < text.Length && (text[pos + 1] == '?' || text[pos + 1] == '!'))
				{
					pos = SkipPast(text, pos, ">");
					continue;
				}

				int end = text.IndexOf('>', pos);
				if (end < 0)
				{
					pos = text.Length;
					break;
				}

				// An end tag closes the list being read, whatever its name.
				if (pos + 1 < text.Length && text[pos + 1] == '/')
				{
					pos = end + 1;
					break;
				}

				TNode node = new TNode();
				string tag = text.Substring(pos + 1, end - pos - 1).Trim();
				bool empty = tag.EndsWith("/");
				if (empty)
					tag = tag.Substring(0, tag.Length - 1).Trim();
				int space = tag.IndexOfAny(new char[] { ' ', '\t', '\r', '\n' });
				node.Name = space < 0 ? tag : tag.Substring(0, space);
				nodes.Add(node);
				pos = end + 1;

				if (!empty)
				{
					int start = pos;
					node.Children = ReadNodes(text, ref pos);
					if (node.Children.Count == 0)
					{
						// The text runs up to the end tag, which ReadNodes has passed.
						int close = text.LastIndexOf('<', pos - 1, pos - start);
						node.Text = WebUtility.HtmlDecode(text.Substring(start, (close < start ? pos : close) - start));
					}
				}
			}

			if (pos < 0)
				pos = text.Length;
			return nodes;
		}

		private static int SkipPast(string text, int pos, string mark)
		{
			int i = text.IndexOf(mark, pos, StringComparison.Ordinal);
			return i < 0 ? text.Length : i + mark.Length;
		}

		/// <summary>
		/// The text of the tagIndex-th element named tag inside the parentIndex-th top-level
		/// element named parentTag; parentTag "" means the top level itself. Indices count
		/// from 1.
		/// </summary>
		/// <returns>the text, or defaultValue when there is no such element</returns>
		public string GetString(string parentTag, int parentIndex, string tag, int tagIndex, string defaultValue)
		{
			List<TNode> list = Nodes;
			if (parentTag != "")
			{
				TNode parent = Find(Nodes, parentTag, parentIndex);
				if (parent == null)
					return defaultValue;
				list = parent.Children;
			}

			TNode node = Find(list, tag, tagIndex);
			return node == null ? defaultValue : node.Text;
		}

		private static TNode Find(List<TNode> list, string name, int index)
		{
			foreach (TNode n in list)
				if (n.Name == name && --index == 0)
					return n;
			return null;
		}

		/// <summary>
		/// The tag names of the top-level elements, in file order.
		/// </summary>
		public string[] GetNodes()
		{
			string[] names = new string[Nodes.Count];
			for (int i = 0; i < names.Length; i++)
				names[i] = Nodes[i].Name;
			return names;
		}
	}
}
