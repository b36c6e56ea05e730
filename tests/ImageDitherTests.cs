using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
	public class ImageDitherTests
	{
		[Fact]
		public void DroppedFolderFillsThePathAndADroppedFileIsIgnored()
		{
			string dir = Forms.NewFolder();
			string file = Path.Combine(dir, "a.txt");
			File.WriteAllText(file, "x");
			using (ImageDither.Form1 form = new ImageDither.Form1(""))
			{
				Assert.Equal(new DirectoryInfo(dir).FullName, Drop(form, dir));
				Assert.Equal("", Drop(form, file));
			}
		}

		static string Drop(Form form, string path)
		{
			DragEventArgs e = new DragEventArgs(new DataObject("FileName", new string[] { path }), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
			Forms.Raise(form, "OnDragEnter", e);
			Forms.Raise(form, "OnDragDrop", e);
			return form.Controls["txtPfad"].Text;
		}
	}
}
