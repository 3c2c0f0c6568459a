using System;

namespace MyApplication
{
	/// <summary>
	/// Sound effect labels and their file names. There is no name table: a label's file name is
	/// its member name.
	/// </summary>
	public static class SELabel
	{
		public static string GetFileName( Label.SE filelabel )
		{
			return filelabel.ToString();
		}

		/// <summary>
		/// The label whose member name is str, or "_" + str for names that start with a digit;
		/// INVALID when there is none.
		/// </summary>
		public static Label.SE GetLabel( string str )
		{
			foreach( string name in new string[] { str, "_" + str } ) {
				if( Array.IndexOf( Enum.GetNames( typeof(Label.SE) ), name ) >= 0 ) {
					return (Label.SE)Enum.Parse( typeof(Label.SE), name );
				}
			}
			return Label.SE.INVALID;
		}
	}
}
