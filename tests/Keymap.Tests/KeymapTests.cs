/*
 * Drives the main keymap window through its private handlers and fields, reading results back from
 * the list view, its images and the database file. Each test gets a new main form over its own
 * copy of Keymaps.mdb. A dialog that a handler shows modally is filled by a watcher registered
 * just before that handler is called. Scalar checks or seeds the same file directly with SQLite.
 * Export builds a keymap, adds mapping rows by SQL, runs the export and save dialogs and returns
 * the written file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Keymap.Tests
{
	/// <summary>
	/// Each test works on a fresh copy of the built Keymaps.mdb, in a folder of its own that becomes
	/// the current directory, as the program's Data Source is.
	/// </summary>
	public class KeymapTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance per test, so this form and its database copy serve one test
		/// only.
		/// </summary>
		readonly mainForm main;

		public KeymapTests()
		{
			// The GUID gives each test its own folder, so copies never overwrite one another.
			string dir = Path.Combine(Path.GetTempPath(), "keymap-" + Guid.NewGuid());
			Directory.CreateDirectory(dir);
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Keymaps.mdb"), Path.Combine(dir, "Keymaps.mdb"));
			// Scalar's relative Data Source resolves against this folder. The current directory is
			// process-wide, which is why the assembly turns off parallel tests.
			Environment.CurrentDirectory = dir;
			main = new mainForm();
			// Show rather than Application.Run, so the constructor returns and tests can call
			// handlers directly.
			main.Show();
		}

		public void Dispose()
		{
			main.Dispose();
		}

		/// <summary>
		/// Opens a new connection for each statement and returns the first column of the first row.
		/// COUNT(*) comes back as a long, hence the 0L and 2L in the asserts.
		/// </summary>
		static object Scalar(string sql)
		{
			using (SqliteConnection connection = new SqliteConnection("Data Source=Keymaps.mdb"))
			{
				connection.Open();
				return new SqliteCommand(sql, connection).ExecuteScalar();
			}
		}

		/// <summary>
		/// Keymap > New with a name, the font DejaVu Sans and a range, then OK.
		/// </summary>
		void New(string name, int from, int to, string comments = "")
		{
			// The watcher must be started first: the New handler does not return until the modal
			// dialog closes.
			Gui.When<PropertiesForm>(dlg =>
			{
				Gui.Get<ComboBox>(dlg, "comboName").Text = name;
				Gui.Get<TextBox>(dlg, "textFont").Text = "DejaVu Sans";
				// A NumericUpDown throws if Value lies outside its Minimum and Maximum, so the
				// range must fit the dialog's limits.
				Gui.Get<NumericUpDown>(dlg, "numRangeFrom").Value = from;
				Gui.Get<NumericUpDown>(dlg, "numRangeTo").Value = to;
				Gui.Get<TextBox>(dlg, "textLanguage").Text = "hi";
				Gui.Get<TextBox>(dlg, "textComments").Text = comments;
				Gui.Click(dlg, "btnOK");
			});
			Gui.Menu(main, "menuKMapNew_Click");
		}

		string[] Labels()
		{
			return Gui.Get<ListView>(main, "listViewGlyphs").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
		}

		/// <summary>
		/// Selects the glyphs and activates them; fill handles the mappings dialog. The timer that
		/// waits for the dialog is returned, to be stopped when none may come.
		/// </summary>
		Timer Activate(int[] items, Action<MappingsForm> fill)
		{
			ListView list = Gui.Get<ListView>(main, "listViewGlyphs");
			// Clearing first leaves only the given indexes selected. An index past the end throws.
			list.SelectedItems.Clear();
			foreach (int i in items)
			{
				list.Items[i].Selected = true;
			}
			// Returned so a caller expecting no dialog can dispose it; otherwise it would go on
			// waiting and might catch a later dialog.
			Timer timer = Gui.When(fill);
			Gui.Call(main, "listViewGlyphs_ItemActivate", list, EventArgs.Empty);
			return timer;
		}

		void Map(int[] items, string transChars, string charType)
		{
			Activate(items, dlg =>
			{
				Gui.Get<TextBox>(dlg, "textTrans").Text = transChars;
				Gui.Get<ComboBox>(dlg, "comboCharType").SelectedItem = charType;
				Gui.Click(dlg, "btnOK");
			});
		}

		/// <summary>
		/// OK on the dialog, which must answer with a message box; true when the dialog stays open.
		/// The dialog is then cancelled.
		/// </summary>
		static bool Refused(Form dlg)
		{
			bool messageShown = false;
			// The message box is found by type name. Closing it lets the OK click below return.
			Gui.When(f => f.GetType().Name == "MessageBoxForm", box => { messageShown = true; box.Close(); });
			Gui.Click(dlg, "btnOK");
			// Read after the click returns, that is, after the message box has been closed.
			bool stayedOpen = dlg.Visible;
			Gui.Click(dlg, "btnCancel");
			// Both are needed: a message box followed by the dialog closing does not count as a
			// refusal.
			return messageShown && stayedOpen;
		}

		[Fact]
		public void Start_OpensTheMainWindowWithItsIconAndMenus_AndExitEndsIt()
		{
			Assert.NotNull(main.Icon);
			Assert.Equal(new[] { "&Keymap", "&View" }, main.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
			Assert.Equal(new[] { "&New", "&Open", "E&xport...", "-", "&Exit" }, main.Menu.MenuItems[0].MenuItems.Cast<MenuItem>().Select(m => m.Text));
			Assert.Equal("&Refresh", main.Menu.MenuItems[1].MenuItems[0].Text);
			// Application.Run blocks until main closes. The watcher calls Exit from inside that
			// loop, and the assert then sees the window hidden.
			Gui.When(f => f == main, f => Gui.Menu(main, "menuKMapExit_Click"));
			Application.Run(main);
			Assert.False(main.Visible);
		}

		[Fact]
		public void New_StoresTheKeymapAndListsItsGlyphs()
		{
			// 0x41 to 0x5A is 26 code points, labelled by character and decimal value, from "A
			// (65)" to "Z (90)".
			New("Latin", 0x41, 0x5A);
			string[] labels = Labels();
			Assert.Equal(26, labels.Length);
			Assert.Equal("A (65)", labels[0]);
			Assert.Equal("Z (90)", labels[25]);
			Assert.Equal(26, Gui.Get<ImageList>(main, "imageListLargeGlyphs").Images.Count);
		}

		[Fact]
		public void Open_ListsTheStoredKeymapsAndShowsTheChosenOne()
		{
			New("Latin", 0x41, 0x5A);
			// Greek is created after Latin but is expected first in the Open list.
			New("Greek", 0x391, 0x3A9);
			object[] names = null;
			Gui.When<PropertiesForm>(dlg =>
			{
				ComboBox combo = Gui.Get<ComboBox>(dlg, "comboName");
				names = combo.Items.Cast<object>().ToArray();
				combo.SelectedItem = "Latin";
				Gui.Click(dlg, "btnOK");
			});
			Gui.Menu(main, "menuKMapOpen_Click");
			Assert.Equal(new object[] { "Greek", "Latin" }, names);
			// The Greek range 0x391 to 0x3A9 would give 25 items, so 26 shows that Latin replaced
			// it.
			Assert.Equal(26, Labels().Length);
			// Opening a keymap adds no row.
			Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM Keymaps"));
		}

		[Fact]
		public void PropertiesOk_WithAnEmptyName_IsRefusedAndStoresNothing()
		{
			bool refused = false;
			// No field is filled, so OK meets an empty name.
			Gui.When<PropertiesForm>(dlg => refused = Refused(dlg));
			Gui.Menu(main, "menuKMapNew_Click");
			Assert.True(refused);
			Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM Keymaps"));
		}

		[Fact]
		public void GlyphList_WideRangeHasHexLabelsAndJoiners_AndValidationLeavesOutMissingGlyphs()
		{
			// 0x370 to 0x37F gives 16 code points; the zero-width non-joiner and joiner follow,
			// making 18.
			New("Greek", 0x370, 0x37F);
			string[] labels = Labels();
			Assert.Equal(18, labels.Length);
			Assert.Equal("\u0370 (0x370)", labels[0]);
			Assert.Equal(new[] { "\u200C (0x200C)", "\u200D (0x200D)" }, labels.Skip(16));

			// DejaVu Sans has no glyphs for U+0378 and U+0379.
			RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Ixlevex\Aksharamala\Keymap");
			// The value is set under the program's key in the current user's hive. The finally
			// removes it even if Refresh throws, so later tests run without validation.
			key.SetValue("Validate Codepoints", 1);
			try
			{
				Gui.Menu(main, "menuViewRefresh_Click");
			}
			finally
			{
				key.DeleteValue("Validate Codepoints");
			}
			labels = Labels();
			// 18 minus the two missing code points U+0378 and U+0379 leaves 16.
			Assert.Equal(16, labels.Length);
			Assert.DoesNotContain("\u0378 (0x378)", labels);
		}

		[Fact]
		public void Mapping_IsStoredAndShownAfterRefresh()
		{
			New("Latin", 0x41, 0x5A);
			Map(new[] { 0 }, "a", "Vowel Letter");
			// One mapping covers two glyphs at once.
			Map(new[] { 1, 2 }, "bc", "Consonant");
			Gui.Menu(main, "menuViewRefresh_Click");

			// Image 0 is glyph A. The test expects some clearly blue pixel (B above 150, R and G
			// below 100) in its 64 by 64 picture after it was mapped.
			Bitmap picture = (Bitmap) Gui.Get<ImageList>(main, "imageListLargeGlyphs").Images[0];
			Assert.Contains(Enumerable.Range(0, 64 * 64).Select(p => picture.GetPixel(p % 64, p / 64)), c => c.B > 150 && c.R < 100 && c.G < 100);
			// 27 is the 26 glyphs plus one item, last in the list, for the two-glyph mapping,
			// labelled by its glyphs "BC".
			Assert.Equal(27, Labels().Length);
			Assert.Equal("BC", Labels()[26]);

			string transChars = null, charType = null;
			// Reopening glyph 0 shows the stored values, which are read and then cancelled.
			Activate(new[] { 0 }, dlg =>
			{
				transChars = Gui.Get<TextBox>(dlg, "textTrans").Text;
				charType = Gui.Get<ComboBox>(dlg, "comboCharType").Text;
				Gui.Click(dlg, "btnCancel");
			});
			Assert.Equal("a", transChars);
			Assert.Equal("Vowel Letter", charType);
		}

		[Fact]
		public void Mapping_OfNoGlyphOrWithAnEmptyTransliteration_IsRefusedAndStoresNothing()
		{
			New("Latin", 0x41, 0x5A);
			bool refused = false;
			// The transliteration box starts empty, so OK meets an empty transliteration.
			Activate(new[] { 0 }, dlg => refused = Refused(dlg));
			Assert.True(refused);
			Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM Mappings"));

			// A double-click beside the glyphs activates the list with none selected.
			bool opened = false;
			// With nothing selected, the test expects no dialog. Dispose stops the watcher so it
			// cannot catch a later one.
			Activate(new int[0], dlg => { opened = true; Gui.Click(dlg, "btnCancel"); }).Dispose();
			Assert.False(opened);
		}

		/// <summary>
		/// A keymap with a two-line comment and the given mappings (font characters, transliteration,
		/// CharTypes ID), exported as Keymap > Export does past the licence check: the export dialog
		/// with the icons 3000 and 3001, then the save dialog.
		/// </summary>
		string Export(bool regular, params object[][] mappings)
		{
			// The comment's CRLF gives the two-line comment that the expected header is built
			// from.
			New("Test", 0x41, 0x5A, "Test keymap\r\nv1 first");
			foreach (object[] m in mappings)
			{
				// The array fills {0} to {2}: font characters, transliteration and CharTypes ID,
				// for keymap 1. Values are quoted unescaped, so they must not contain an
				// apostrophe.
				Scalar(string.Format("INSERT INTO Mappings VALUES (1, '{0}', '{1}', {2})", m));
			}
			int iconEn, iconDi;
			byte exportType;
			using (ExportForm export = new ExportForm())
			{
				Gui.When<ExportForm>(dlg =>
				{
					// Indexes 0 and 1 are the choices that come out as icons 3000 and 3001 in the
					// #icons line.
					Gui.Get<ComboBox>(dlg, "comboIconEn").SelectedIndex = 0;
					Gui.Get<ComboBox>(dlg, "comboIconDi").SelectedIndex = 1;
					Gui.Get<RadioButton>(dlg, regular ? "radioRegular" : "radioReverslit").Checked = true;
					Gui.Click(dlg, "btnSave");
				});
				Assert.Equal(DialogResult.Yes, export.ShowDialog());
				// Read after the dialog has closed but before the form is disposed.
				export.exportOptions(out iconEn, out iconDi, out exportType);
			}
			string file = Path.GetFullPath("test.akt");
			// The save dialog is matched by its title. Its first editable combo box takes the
			// path, and the Save button confirms it.
			Gui.When(f => f.Text == "Save As", dlg =>
			{
				Gui.Controls(dlg).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
				Gui.Controls(dlg).OfType<Button>().First(b => b.Text == "Save").PerformClick();
			});
			// kmapSave returns the full path it wrote, so this also checks that the typed path was
			// used.
			Assert.Equal(file, Gui.Call(main, "kmapSave", iconEn, iconDi, exportType));
			return File.ReadAllText(file);
		}

		[Fact]
		public void ExportOptions_WithNoIconChosen_GiveIconZero()
		{
			int iconEn, iconDi;
			byte exportType;
			using (ExportForm export = new ExportForm())
			{
				Gui.When<ExportForm>(dlg => Gui.Click(dlg, "btnSave"));
				Assert.Equal(DialogResult.Yes, export.ShowDialog());
				export.exportOptions(out iconEn, out iconDi, out exportType);
			}
			// With no combo selection, both icon options come out as 0.
			Assert.Equal(new[] { 0, 0 }, new[] { iconEn, iconDi });
		}

		/// <summary>
		/// One mapping for each CharTypes ID from 1 to 7, as font characters, transliteration and
		/// ID.
		/// </summary>
		static readonly object[][] everyType =
		{
			new object[] { "q", "k", 6 }, new object[] { "x", "g", 7 }, new object[] { "w", "a", 3 },
			new object[] { "e", "i", 4 }, new object[] { "o", "OM", 5 }, new object[] { "f", "i", 1 },
			new object[] { "z", "r", 2 }
		};

		/// <summary>
		/// The stored comment's first line keeps its "\r" before the header's own "\r\n". The
		/// remaining lines follow under History with two spaces of indent.
		/// </summary>
		const string comment = "// ===================================================================\r\n" +
			"// Test keymap\r\r\n// \r\n// History:\r\n//  v1 first\r\n" +
			"// ===================================================================\r\n\r\n";

		[Fact]
		public void Export_Reversliteration()
		{
			// Reversliteration puts the font characters first. ID 7 "x" joined with ID 3 "w" gives
			// "xw g a"; ID 1 "f" and ID 2 "z" are prefixed to the consonant forms, as in "fxw gi"
			// and "zq kr".
			Assert.Equal(comment +
				"#id rtest\r\n#name Test Reversliteration (Beta!)\r\n#virama 0x0, smart\r\n#icons 3000, 3001\r\n" +
				"#language hi\r\n#scheme DejaVu Sans\r\n#encoding ITRANS\r\n#others\r\n" +
				"\r\n// =*= vowel signs\r\n\r\n\r\nw\ta\tv\r\n// =*= Vowel Before Consonant\r\nfxw\tgi\tv\r\nfq\tki\tv\r\n" +
				"\r\n// =*= vowels\r\n\r\n\r\ne\ti\tv\r\n" +
				"\r\n// =*= consonants\r\n\r\n\r\nxw\tg\ta\r\nx\tg\to\r\nq\tk\ta\r\n// =*= Consonant Before Consonant\r\nzxw\tgr\ta\r\nzq\tkr\ta\r\n" +
				"\r\n// =*= others\r\n\r\n\r\no\tOM\to\r\n#end\r\n",
				Export(false, everyType));
		}

		[Fact]
		public void Export_ReversliterationWithoutVowelSignA_WritesTheHalfFormAlone()
		{
			// Without an ID 3 mapping there is no "xw" line, only the half form "x g o", and the
			// prefixed lines disappear.
			Assert.EndsWith("// =*= consonants\r\n\r\n\r\nx\tg\to\r\nq\tk\ta\r\n\r\n// =*= others\r\n\r\n\r\n#end\r\n",
				Export(false, new object[] { "q", "k", 6 }, new object[] { "x", "g", 7 }));
		}

		[Fact]
		public void Export_Regular()
		{
			// The regular export puts transliteration before font characters, in insertion order.
			// Virama, scheme and encoding are left empty.
			Assert.Equal(comment +
				"#id test\r\n#name Test Transliteration (Beta!)\r\n#virama \r\n#icons 3000, 3001\r\n" +
				"#language hi\r\n#scheme \r\n#encoding \r\n#others\r\n" +
				"g\tx\ta\r\nk\tq\ta\r\nOM\to\to\r\ni\te\tv\r\na\tw\tv\r\nr\tz\ta\r\ni\tf\tv\r\n#end\r\n",
				Export(true, everyType));
		}
	}
}
