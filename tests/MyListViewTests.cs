/*
 * Tests that myListView.ReadXML turns a LIST document into list rows. Each table becomes one item
 * whose subitems follow the table's child elements in document order. Each field gets a column
 * that is 100 wide for show="1" and 0 wide for show="0". The Health value is expected to pick the
 * row's image. Row and List build the documents, and Texts reads an item back for comparison.
 */
using System.Windows.Forms;
using Xunit;

namespace Tests
{
	public class MyListViewTests
	{
		/// <summary>
		/// Fields come in the order ObjectID, Name, Size, Health. Only Name and Size carry
		/// show="1", so only columns 1 and 2 are expected to be visible.
		/// </summary>
		public static string Row(string id, string name, string size, int health)
		{
			return "<table><ObjectID show=\"0\">" + id + "</ObjectID><Name show=\"1\">" + name + "</Name><Size show=\"1\">" + size
				+ "</Size><Health show=\"0\">" + health + "</Health></table>";
		}

		public static string List(params string[] rows)
		{
			return "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?><LIST>" + string.Join("", rows) + "</LIST>";
		}

		[Fact]
		public void ReadXMLShowsEachTableAsARow()
		{
			using(myListView.myListView list = new myListView.myListView())
			{
				list.ReadXML(List(Row("11", "first", "1.5 MB", 1), Row("12", "second", "2 MB", 6)));

				Assert.Equal(2, list.Items.Count);
				Assert.Equal(new[] { "11", "first", "1.5 MB", "1" }, Texts(list.Items[0]));
				Assert.Equal(new[] { "12", "second", "2 MB", "6" }, Texts(list.Items[1]));
				// The expected image index is health minus one: health 1 gives 0 and health 6
				// gives 5.
				Assert.Equal(0, list.Items[0].ImageIndex);
				Assert.Equal(5, list.Items[1].ImageIndex);
				Assert.Equal(4, list.Columns.Count);
				Assert.Equal(0, list.Columns[0].Width);
				Assert.Equal(100, list.Columns[1].Width);
				Assert.Equal(100, list.Columns[2].Width);
				Assert.Equal(0, list.Columns[3].Width);
			}
		}

		[Fact]
		public void IndentedListsAndAnyCharactersAreReadAsTheyStand()
		{
			using(myListView.myListView list = new myListView.myListView())
			{
				// Whitespace between elements is expected to add nothing: two fields give exactly
				// two subitems and two columns.
				list.ReadXML("<LIST>\n  <table>\n    <ObjectID show=\"0\">7</ObjectID>\n    <Name show=\"1\">café</Name>\n  </table>\n</LIST>");
				Assert.Equal(new[] { "7", "café" }, Texts(list.Items[0]));
				Assert.Equal(2, list.Columns.Count);

				// The list reaches ReadXML as a string, so the Latin-1 declaration in List is
				// expected to leave the Cyrillic name as it stands.
				list.ReadXML(List(Row("8", "Привет", "1 MB", 2)));
				Assert.Equal("Привет", list.Items[0].SubItems[1].Text);
			}
		}

		[Fact]
		public void EachValueStaysInItsColumnWhenHealthComesBeforeAHiddenField()
		{
			using(myListView.myListView list = new myListView.myListView())
			{
				// With Health second, the values and widths follow each field's own position and
				// show flag. That gives widths 100, 0, 0, 100, and health 2 gives image 1.
				list.ReadXML(List("<table><Name show=\"1\">a</Name><Health show=\"0\">2</Health><ObjectID show=\"0\">5</ObjectID><Size show=\"1\">1 MB</Size></table>"));

				Assert.Equal(new[] { "a", "2", "5", "1 MB" }, Texts(list.Items[0]));
				Assert.Equal(1, list.Items[0].ImageIndex);
				Assert.Equal(new[] { 100, 0, 0, 100 }, new[] { list.Columns[0].Width, list.Columns[1].Width, list.Columns[2].Width, list.Columns[3].Width });
			}
		}

		[Fact]
		public void AReloadWithFewerRowsThanTheSelectedIndexSelectsNone()
		{
			using(myListView.myListView list = new myListView.myListView())
			{
				list.ReadXML(List(Row("1", "a", "1 MB", 1), Row("2", "b", "1 MB", 1), Row("3", "c", "1 MB", 1)));
				// Index 2 no longer exists after the two-row reload, so nothing may stay selected.
				list.Items[2].Selected = true;

				list.ReadXML(List(Row("1", "a", "1 MB", 1), Row("2", "b", "1 MB", 1)));

				Assert.Equal(2, list.Items.Count);
				Assert.Equal(-1, list.GetSelectedItem());
				Assert.Empty(list.SelectedIndices);
			}
		}

		private static string[] Texts(ListViewItem item)
		{
			// SubItems[0] is the item's own text, so the array starts with the first field.
			string[] texts = new string[item.SubItems.Count];
			for(int i = 0; i < texts.Length; i++)
				texts[i] = item.SubItems[i].Text;
			return texts;
		}
	}
}
