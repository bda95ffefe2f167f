using System;

namespace VirtualPhotoOrganizer.Photo
{
	/// <summary>
	/// A photo of an album: the image file, its thumbnail, a title, a description and the
	/// time the photo was taken.
	/// </summary>
	internal class Photo
	{
		public string Path { get { return _Path; } set { _Path = value; } }
		public string Thumbnail { get { return _Thumbnail; } set { _Thumbnail = value; } }
		public string Title { get { return _Title; } set { _Title = value; } }
		public string Description { get { return _Description; } set { _Description = value; } }
		public DateTime TimeTaken { get { return _TimeTaken; } set { _TimeTaken = value; } }

		string _Path;
		string _Thumbnail;
		string _Title;
		string _Description;
		DateTime _TimeTaken;

		public Photo(string path, string thumbnail, string title, string description, DateTime timeTaken)
		{
			_Path = path;
			_Thumbnail = thumbnail;
			_Title = title;
			_Description = description;
			_TimeTaken = timeTaken;
		}
	}
}
