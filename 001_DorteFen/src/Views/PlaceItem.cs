/*
 * SQLite.Net row type for a place, keyed by an auto-incremented integer id.
 */
using Xamarin.Forms;
using SQLite.Net;
using SQLite.Net.Attributes;
using XLabs.Ioc;
using XLabs.Forms.Controls;

namespace DorteFen.Views
{
	public class PlaceItem
	{
		[PrimaryKey, AutoIncrement]
		public int id { get; set; }

		public string name { get; set; }

		/// <summary>
		/// A unique index here makes inserting a duplicate uid fail.
		/// </summary>
		[Unique]
		public string uid { get; set; }

		public string funcimage { get; set; }

	}
}
