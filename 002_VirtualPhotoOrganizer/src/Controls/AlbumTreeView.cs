using System;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Photo;

namespace VirtualPhotoOrganizer.Controls
{
	// SKELETON (to be written)
	internal class AlbumTreeView : TreeView
	{
		public delegate void DelegateAlbumDropped(TreeView srcTV, TreeNode srcParent, TreeNode destNode);
		public event DelegateAlbumDropped AlbumDropped;
		public bool AllowDrag { get { return false; } set { } }
		public void ParseRootAlbum(RootAlbum rootAlbum) { throw new NotImplementedException(); }
		public void ParseSubAlbums(TreeNodeCollection nodes, AlbumCollection albums) { throw new NotImplementedException(); }
	}
}
