/*
 * Holds the in-memory list of uploaded image records and the path of the JSON file they are saved
 * to, images.json in the application's base directory; uploadImageListExt loads and saves this
 * list.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace WinFormsLibrary.NaverEdior2.Image
{
	public class UploadImageList
	{
		/// <summary>
		/// Used by uploadImageListExt as the attempt count for every file and JSON retry loop.
		/// </summary>
		public const int REPEAT_NUM = 20;
		public List<ImageInfo> Images { get; set; }

		public string Path { get; private set; }
		public UploadImageList()
		{
			Images = new List<ImageInfo>();
			Path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images.json");
		}

		public class ImageInfo
		{
			public string Url { get; set; } = string.Empty;
			public string FileName { get; set; } = string.Empty;

			public ImageInfo() { }

			public ImageInfo(string url, string fileName) 
			{
				Url = url;
				FileName = fileName;
				// Only this constructor stamps the local upload time; the parameterless one leaves
				// UploadDate for the JSON deserializer to fill.
				UploadDate = DateTime.Now;
			}

			public DateTime UploadDate { get; set; }
		}
	}
}
