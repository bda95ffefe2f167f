using System;
using System.Reflection;

using VirtualPhotoOrganizer.Photo;

namespace VirtualPhotoOrganizer.Util
{
	/// <summary>
	/// This class can send Albums to the printer.
	/// </summary>
	internal class Printer
	{
		private const string VECTOR = "WIA.Vector";
		private const string COMMDLG = "WIA.CommonDialog";
		private const string ADD = "Add";
		private const string SHOWPPRINTWIZ = "ShowPhotoPrintingWizard";

		private PhotoCollection _Photos;

		/// <summary>
		/// Construct the Printer
		/// </summary>
		/// <param name="photos">Photos that will be printed.</param>
		public Printer (PhotoCollection photos)
		{
			_Photos = photos;
		}

		/// <summary>
		/// Photos that will be printed
		/// </summary>
		public PhotoCollection Photos
		{
			set
			{
				_Photos = value;
			}
			get
			{
				return _Photos;
			}
		}

		/// <summary>
		/// Sends the album to the printer
		/// </summary>
		public void Print ()
		{
			// Both ProgIDs resolve only when the imaging automation library is registered; without
			// it printing silently does nothing.
			Type VectorTyp = Type.GetTypeFromProgID (VECTOR);
			Type CommDlgTyp = Type.GetTypeFromProgID (COMMDLG);
			if (VectorTyp == null || CommDlgTyp == null ) return;

			object VectorObj = Activator.CreateInstance(VectorTyp);
			object CommDlgObj = null;

			foreach (Photo.Photo p in _Photos)
			{
				// Each photo path is added to the vector by late-bound call, so the wizard shows
				// the photos in collection order.
				VectorTyp.InvokeMember(ADD, BindingFlags.InvokeMethod, null, VectorObj, new object[2] {p.Path, 0});
			}

			CommDlgObj = Activator.CreateInstance(CommDlgTyp);
			// The printing wizard receives the whole vector at once and runs modally until the
			// user closes it.
			CommDlgTyp.InvokeMember(SHOWPPRINTWIZ, BindingFlags.InvokeMethod, null, CommDlgObj, new object[1] {VectorObj});
			CommDlgObj = null;
			VectorObj = null;
		}
	}
}
