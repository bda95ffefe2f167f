using System;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Photo;

namespace VirtualPhotoOrganizer.Controls
{
	/// <summary>
	/// A tree of albums: node text = album name, Tag = the Album. Album nodes dragged inside the
	/// tree are moved (onto a node = into it, onto empty space = to the top level); nodes dragged
	/// from another AlbumTreeView are copied. Both raise AlbumDropped.
	/// </summary>
	internal class AlbumTreeView : TreeView
	{
		/// <summary>
		/// Delegate for dropped album nodes
		/// </summary>
		/// <param name="srcTV">The tree the node was dragged from</param>
		/// <param name="srcParent">The node's parent in srcTV (null = top level)</param>
		/// <param name="destNode">The node it was dropped into (null = top level)</param>
		public delegate void DelegateAlbumDropped(TreeView srcTV, TreeNode srcParent, TreeNode destNode);

		/// <summary>
		/// Rises when album nodes were dropped into this tree
		/// </summary>
		public event DelegateAlbumDropped AlbumDropped;

		bool _AllowDrag = false;
		// The effect decided on DragEnter (by this tree and its DragEnter handlers), kept while
		// the pointer moves over the tree.
		DragDropEffects DragEffect = DragDropEffects.None;

		/// <summary>
		/// Whether album nodes may be dragged out of this tree
		/// </summary>
		public bool AllowDrag
		{
			get
			{
				return _AllowDrag;
			}
			set
			{
				_AllowDrag = value;
			}
		}

		/// <summary>
		/// Fills the tree with the albums of the root album
		/// </summary>
		public void ParseRootAlbum(RootAlbum rootAlbum)
		{
			BeginUpdate();
			Nodes.Clear();
			ParseSubAlbums(Nodes, rootAlbum.Albums);
			EndUpdate();
		}

		/// <summary>
		/// Adds a node for each album, and below it its sub-albums
		/// </summary>
		public void ParseSubAlbums(TreeNodeCollection nodes, AlbumCollection albums)
		{
			foreach(Album a in albums)
			{
				TreeNode node = new TreeNode(a.AlbumName);
				node.Tag = a;
				ParseSubAlbums(node.Nodes, a.Albums);
				nodes.Add(node);
			}
		}

		protected override void OnItemDrag(ItemDragEventArgs e)
		{
			base.OnItemDrag(e);
			if(_AllowDrag && e.Item is TreeNode)
			{
				DoDragDrop(e.Item, DragDropEffects.Move | DragDropEffects.Copy);
			}
		}

		protected override void OnDragEnter(DragEventArgs e)
		{
			TreeNode node = GetDraggedNode(e.Data);
			if(node != null)
			{
				// Nodes of this tree are moved, those of another album tree copied.
				if(node.TreeView == this)
					e.Effect = DragDropEffects.Move;
				else if(node.TreeView is AlbumTreeView)
					e.Effect = DragDropEffects.Copy;
				else
					e.Effect = DragDropEffects.None;
			}
			// The DragEnter handlers may still refuse (AlbumsPane refuses nodes of other trees).
			base.OnDragEnter(e);
			DragEffect = e.Effect;
		}

		protected override void OnDragOver(DragEventArgs e)
		{
			e.Effect = DragEffect;
			base.OnDragOver(e);
		}

		protected override void OnDragDrop(DragEventArgs e)
		{
			TreeNode node = GetDraggedNode(e.Data);
			if(node != null && DragEffect != DragDropEffects.None)
			{
				TreeNode dest = GetNodeAt(PointToClient(new System.Drawing.Point(e.X, e.Y)));
				DropNode(node, dest);
			}
			base.OnDragDrop(e);
		}

		/// <summary>
		/// Moves a node of this tree, or copies one of another tree, into dest (null = top level)
		/// and raises AlbumDropped. A node dropped onto itself or its own sub-nodes stays put.
		/// </summary>
		internal void DropNode(TreeNode node, TreeNode dest)
		{
			TreeView srcTV = node.TreeView;
			TreeNode srcParent = node.Parent;
			TreeNode dropped;

			if(srcTV == this)
			{
				for(TreeNode n = dest; n != null; n = n.Parent)
				{
					if(n == node)
						return;
				}
				node.Remove();
				dropped = node;
			}
			else
			{
				// Clone copies the text, the Tag (the album) and the sub-nodes.
				dropped = (TreeNode)node.Clone();
			}

			if(dest != null)
			{
				dest.Nodes.Add(dropped);
				dest.Expand();
			}
			else
			{
				Nodes.Add(dropped);
			}
			SelectedNode = dropped;

			AlbumDropped(srcTV, srcParent, dest);
		}

		private static TreeNode GetDraggedNode(IDataObject data)
		{
			if(data != null && data.GetDataPresent(typeof(TreeNode).FullName, false))
				return data.GetData(typeof(TreeNode).FullName, false) as TreeNode;
			return null;
		}
	}
}
