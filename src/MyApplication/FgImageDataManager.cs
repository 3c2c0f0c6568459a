/*
 * Loads foreground and background image sizes from CSV assets when the singleton wakes, then
 * answers size lookups by file name. Awake must run before any lookup. The assets must include
 * ones named fgimage_size_info and bgimage_size_info, or indexing csv_array throws
 * KeyNotFoundException.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MyApplication
{
	public class FgImageDataManager : SingletonMonoBehaviour<FgImageDataManager>
	{
		public TextAsset[]		csv_files;
		private Dictionary<string, CsvParser> csv_array = new Dictionary<string, CsvParser>();

		public class ImageInfo
		{
			public float width;
			public float height;
		};
		private Dictionary<string, ImageInfo>   fg_image_data_array;
		private Dictionary<string, ImageInfo>   bg_image_data_array;

		protected override void Awake()
		{
			base.Awake();
			
			foreach( TextAsset asset in csv_files ) {
				// Keyed by asset name; two assets with the same name make Add throw
				// ArgumentException.
				csv_array.Add( asset.name, new CsvParser( asset ) );
			}
			
			fg_image_data_array = new Dictionary<string, ImageInfo>();
			bg_image_data_array = new Dictionary<string, ImageInfo>();
			for( int i = 0; i < csv_array["fgimage_size_info"].getRowNum(); ++i ){
				ImageInfo image_info = new ImageInfo();
				string filename		= csv_array["fgimage_size_info"].getValue(i, 0);
				// Columns 1 and 2 are parsed as integers and then stored as floats, so a cell like
				// "12.5" throws FormatException.
				image_info.width	= int.Parse( csv_array["fgimage_size_info"].getValue(i, 1) );
				image_info.height	= int.Parse( csv_array["fgimage_size_info"].getValue(i, 2) );
				fg_image_data_array.Add( filename, image_info );
			}
			
			for( int i = 0; i < csv_array["bgimage_size_info"].getRowNum(); ++i ){
				ImageInfo image_info = new ImageInfo();
				string filename		= csv_array["bgimage_size_info"].getValue(i, 0);
				image_info.width	= int.Parse( csv_array["bgimage_size_info"].getValue(i, 1) );
				image_info.height	= int.Parse( csv_array["bgimage_size_info"].getValue(i, 2) );
				// A repeated background name keeps the size from its first row. Foreground rows
				// have no such check, so a repeated foreground name makes Add throw.
				if( !bg_image_data_array.ContainsKey(filename) ) {
					bg_image_data_array.Add( filename, image_info );
				}
			}
		}

		void Update()
		{
		}
		
		/// <summary>
		/// Throws KeyNotFoundException for an unknown name, whereas GetBgImageData returns null in
		/// that case.
		/// </summary>
		public ImageInfo GetFgImageData( string filename )
		{
			return fg_image_data_array[filename];
		}

		public ImageInfo GetBgImageData( string filename )
		{
			if( bg_image_data_array != null && bg_image_data_array.ContainsKey(filename) ) {
				return bg_image_data_array[filename];
			}
			return null;
		}
	}
}
