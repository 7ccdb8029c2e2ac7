/*
 * Shows the glyphs of a keymap stored in a Jet database and exports that keymap as a .akt source
 * file. New and Open show a PropertiesForm and pass the chosen name to refresh. refresh loads the
 * keymap row, renders each code point of the row's range plus each multi-character font string as
 * a 64x64 image, and adds it to the list view with its transliteration drawn in blue. It also
 * caches the keymap's id, font, helper keymap and comment in fields that item activation, glyph
 * labelling and export all read later. Export needs a loaded keymap, and it writes the comment
 * block, then the header, then the mappings.
 */
namespace Keymap
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Data;
	using System.Windows.Forms;

	/// <summary>
	/// Summary description for mainForm.
	/// </summary>
	public class mainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem menuKMapNew;
		private System.Windows.Forms.MenuItem menuKMapOpen;
		private System.Windows.Forms.MenuItem menuKMapExit;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuKMapExport;
		private System.Windows.Forms.MenuItem menuKMap;
		private System.Windows.Forms.ListView listViewGlyphs;
		private System.Windows.Forms.ImageList imageListLargeGlyphs;
		/// <summary>
		/// oleDbSelect and oleDbMultiChar run on oleDbConnection and the mapping lookups run on
		/// oleDbConnection2. This lets a reader stay open on one connection while the other
		/// connection answers per-glyph queries.
		/// </summary>
		private System.Data.OleDb.OleDbCommand oleDbSelect;
		private System.Data.OleDb.OleDbConnection oleDbConnection;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private string kmapName;
		private string fontName;
		private string helperKMap;
		private string strComment;
		/// <summary>
		/// -1 marks that no keymap has been loaded yet; export returns early while it has this
		/// value. refresh sets it together with the four string fields above.
		/// </summary>
		private int kmapID = -1;
		private System.Data.OleDb.OleDbCommand oleDbSelectMapping;
		private System.Data.OleDb.OleDbConnection oleDbConnection2;
		private System.Data.OleDb.OleDbCommand oleDbAllMappings;
		private System.Windows.Forms.MenuItem menuView;
		private System.Windows.Forms.MenuItem menuViewRefresh;
		private System.Data.OleDb.OleDbCommand oleDbSelectTrans;
		private System.Data.OleDb.OleDbCommand oleDbMultiChar;

		public mainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(mainForm));
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuKMap = new System.Windows.Forms.MenuItem();
			this.menuKMapNew = new System.Windows.Forms.MenuItem();
			this.menuKMapOpen = new System.Windows.Forms.MenuItem();
			this.menuKMapExport = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuKMapExit = new System.Windows.Forms.MenuItem();
			this.menuView = new System.Windows.Forms.MenuItem();
			this.menuViewRefresh = new System.Windows.Forms.MenuItem();
			this.listViewGlyphs = new System.Windows.Forms.ListView();
			this.imageListLargeGlyphs = new System.Windows.Forms.ImageList(this.components);
			this.oleDbSelect = new System.Data.OleDb.OleDbCommand();
			this.oleDbConnection = new System.Data.OleDb.OleDbConnection();
			this.oleDbSelectMapping = new System.Data.OleDb.OleDbCommand();
			this.oleDbConnection2 = new System.Data.OleDb.OleDbConnection();
			this.oleDbAllMappings = new System.Data.OleDb.OleDbCommand();
			this.oleDbSelectTrans = new System.Data.OleDb.OleDbCommand();
			this.oleDbMultiChar = new System.Data.OleDb.OleDbCommand();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuKMap,
																					 this.menuView});
			// 
			// menuKMap
			// 
			this.menuKMap.Index = 0;
			this.menuKMap.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuKMapNew,
																					  this.menuKMapOpen,
																					  this.menuKMapExport,
																					  this.menuItem3,
																					  this.menuKMapExit});
			this.menuKMap.Text = "&Keymap";
			// 
			// menuKMapNew
			// 
			this.menuKMapNew.Index = 0;
			this.menuKMapNew.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
			this.menuKMapNew.Text = "&New";
			this.menuKMapNew.Click += new System.EventHandler(this.menuKMapNew_Click);
			// 
			// menuKMapOpen
			// 
			this.menuKMapOpen.Index = 1;
			this.menuKMapOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
			this.menuKMapOpen.Text = "&Open";
			this.menuKMapOpen.Click += new System.EventHandler(this.menuKMapOpen_Click);
			// 
			// menuKMapExport
			// 
			this.menuKMapExport.Index = 2;
			this.menuKMapExport.Shortcut = System.Windows.Forms.Shortcut.CtrlE;
			this.menuKMapExport.Text = "E&xport...";
			this.menuKMapExport.Click += new System.EventHandler(this.menuKMapExport_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 3;
			this.menuItem3.Text = "-";
			// 
			// menuKMapExit
			// 
			this.menuKMapExit.Index = 4;
			this.menuKMapExit.Text = "&Exit";
			this.menuKMapExit.Click += new System.EventHandler(this.menuKMapExit_Click);
			// 
			// menuView
			// 
			this.menuView.Index = 1;
			this.menuView.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuViewRefresh});
			this.menuView.Text = "&View";
			// 
			// menuViewRefresh
			// 
			this.menuViewRefresh.Index = 0;
			this.menuViewRefresh.Shortcut = System.Windows.Forms.Shortcut.CtrlR;
			this.menuViewRefresh.Text = "&Refresh";
			this.menuViewRefresh.Click += new System.EventHandler(this.menuViewRefresh_Click);
			// 
			// listViewGlyphs
			// 
			this.listViewGlyphs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewGlyphs.GridLines = true;
			this.listViewGlyphs.LargeImageList = this.imageListLargeGlyphs;
			this.listViewGlyphs.Name = "listViewGlyphs";
			this.listViewGlyphs.Size = new System.Drawing.Size(492, 473);
			this.listViewGlyphs.TabIndex = 1;
			this.listViewGlyphs.ItemActivate += new System.EventHandler(this.listViewGlyphs_ItemActivate);
			// 
			// imageListLargeGlyphs
			// 
			this.imageListLargeGlyphs.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageListLargeGlyphs.ImageSize = new System.Drawing.Size(64, 64);
			this.imageListLargeGlyphs.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// oleDbSelect
			// 
			this.oleDbSelect.CommandText = "SELECT Keymaps.* FROM Keymaps WHERE (Name = ?)";
			this.oleDbSelect.Connection = this.oleDbConnection;
			this.oleDbSelect.Parameters.Add(new System.Data.OleDb.OleDbParameter("Name", System.Data.OleDb.OleDbType.VarWChar, 255, "Name"));
			// 
			// oleDbConnection
			// 
			this.oleDbConnection.ConnectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;Password="""";User ID=Admin;Data Source=Keymaps.mdb;Mode=Share Deny None;Extended Properties="""";Jet OLEDB:System database="""";Jet OLEDB:Registry Path="""";Jet OLEDB:Database Password="""";Jet OLEDB:Engine Type=5;Jet OLEDB:Database Locking Mode=0;Jet OLEDB:Global Partial Bulk Ops=2;Jet OLEDB:Global Bulk Transactions=1;Jet OLEDB:New Database Password="""";Jet OLEDB:Create System Database=False;Jet OLEDB:Encrypt Database=False;Jet OLEDB:Don't Copy Locale on Compact=False;Jet OLEDB:Compact Without Replica Repair=False;Jet OLEDB:SFP=False";
			// 
			// oleDbSelectMapping
			// 
			this.oleDbSelectMapping.CommandText = "SELECT * FROM Mappings WHERE (StrComp(FontChars, ?, 0) = 0) AND (KMapID = ?)";
			this.oleDbSelectMapping.Connection = this.oleDbConnection2;
			this.oleDbSelectMapping.Parameters.Add(new System.Data.OleDb.OleDbParameter("FontChars", System.Data.OleDb.OleDbType.Variant));
			this.oleDbSelectMapping.Parameters.Add(new System.Data.OleDb.OleDbParameter("KMapID", System.Data.OleDb.OleDbType.Integer, 0, System.Data.ParameterDirection.Input, false, ((System.Byte)(10)), ((System.Byte)(0)), "KMapID", System.Data.DataRowVersion.Current, null));
			// 
			// oleDbConnection2
			// 
			this.oleDbConnection2.ConnectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;Password="""";User ID=Admin;Data Source=Keymaps.mdb;Mode=Share Deny None;Extended Properties="""";Jet OLEDB:System database="""";Jet OLEDB:Registry Path="""";Jet OLEDB:Database Password="""";Jet OLEDB:Engine Type=5;Jet OLEDB:Database Locking Mode=0;Jet OLEDB:Global Partial Bulk Ops=2;Jet OLEDB:Global Bulk Transactions=1;Jet OLEDB:New Database Password="""";Jet OLEDB:Create System Database=False;Jet OLEDB:Encrypt Database=False;Jet OLEDB:Don't Copy Locale on Compact=False;Jet OLEDB:Compact Without Replica Repair=False;Jet OLEDB:SFP=False";
			// 
			// oleDbAllMappings
			// 
			this.oleDbAllMappings.CommandText = "SELECT Mappings.*, CharTypes.CharType AS CharTypeAsString FROM Mappings INNER JOIN" +
				" CharTypes ON Mappings.CharType = CharTypes.ID WHERE (Mappings.KMapID = ?) ORDE" +
				"R BY Mappings.CharType DESC";
			this.oleDbAllMappings.Connection = this.oleDbConnection2;
			this.oleDbAllMappings.Parameters.Add(new System.Data.OleDb.OleDbParameter("KMapID", System.Data.OleDb.OleDbType.Integer, 0, System.Data.ParameterDirection.Input, false, ((System.Byte)(10)), ((System.Byte)(0)), "KMapID", System.Data.DataRowVersion.Current, null));
			// 
			// oleDbSelectTrans
			// 
			this.oleDbSelectTrans.CommandText = "SELECT * FROM Mappings WHERE (StrComp(TransChars, ?, 0) = 0) AND (KMapID = ?) AND" +
				" (CharType = 3)";
			this.oleDbSelectTrans.Connection = this.oleDbConnection2;
			this.oleDbSelectTrans.Parameters.Add(new System.Data.OleDb.OleDbParameter("TransChars", System.Data.OleDb.OleDbType.Variant));
			this.oleDbSelectTrans.Parameters.Add(new System.Data.OleDb.OleDbParameter("KMapID", System.Data.OleDb.OleDbType.Integer, 0, System.Data.ParameterDirection.Input, false, ((System.Byte)(10)), ((System.Byte)(0)), "KMapID", System.Data.DataRowVersion.Current, null));
			// 
			// oleDbMultiChar
			// 
			this.oleDbMultiChar.CommandText = "SELECT * FROM Mappings WHERE ((KMapID = ?) AND (Len([FontChars]) > Val(1)))";
			this.oleDbMultiChar.Connection = this.oleDbConnection;
			this.oleDbMultiChar.Parameters.Add(new System.Data.OleDb.OleDbParameter("KMapID", System.Data.OleDb.OleDbType.Integer, 0, System.Data.ParameterDirection.Input, false, ((System.Byte)(10)), ((System.Byte)(0)), "KMapID", System.Data.DataRowVersion.Current, null));
			// 
			// mainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(492, 473);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.listViewGlyphs});
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu;
			this.Name = "mainForm";
			this.Text = "Aksharamala Keymap Creator";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new mainForm());
		}

		private void menuKMapExit_Click(object sender, System.EventArgs e)
		{
			Application.Exit() ;
		}

		private void menuKMapNew_Click(object sender, System.EventArgs e)
		{
			// The keymap is only loaded when the dialog returns OK; on any other result the
			// current view is left as it is.
			PropertiesForm propertiesForm = new PropertiesForm() ;
			if (propertiesForm.ShowDialog(this) == DialogResult.OK)
			{
				refresh(propertiesForm.KMapName) ;
			}	
		}

		private void menuKMapOpen_Click(object sender, System.EventArgs e)
		{
			PropertiesForm propertiesForm = new PropertiesForm() ;
			// Unlike New, Open calls LoadKMaps on the dialog before showing it.
			propertiesForm.LoadKMaps() ;
			if (propertiesForm.ShowDialog(this) == DialogResult.OK)
			{
				refresh(propertiesForm.KMapName) ;
			}	
		}

		/// <summary>
		/// Returns FontChars from the first CharType 3 row of the current keymap whose TransChars
		/// matches exactly, or null when there is none. StrComp with mode 0 makes the match
		/// case-sensitive. The method opens and closes oleDbConnection2 itself, so callers must not
		/// have it open; kmapSave calls it before opening its connections.
		/// </summary>
		private string getFontChars(string transChars)
		{
			string fontChars = null ;
			oleDbConnection2.Open() ;
			oleDbSelectTrans.Parameters["TransChars"].Value = transChars ;
			oleDbSelectTrans.Parameters["KMapID"].Value = kmapID ;
			System.Data.OleDb.OleDbDataReader r = oleDbSelectTrans.ExecuteReader() ;
			if (r.Read()) 
			{
				fontChars = r["FontChars"].ToString() ;
			}
			r.Close() ;
			oleDbConnection2.Close() ;
			return fontChars ;
		}
		
		/// <summary>
		/// Unlike getFontChars, this uses oleDbConnection2 without opening it, so it depends on
		/// refresh having opened that connection. When helperKMap is non-empty the stored
		/// TransChars is converted through the native transliteration call; otherwise it is
		/// returned unchanged. The result is null when no row matches.
		/// </summary>
		private string getItxChars(string fontChars)
		{
			string itxChars = null ;
			oleDbSelectMapping.Parameters["FontChars"].Value = fontChars ;
			oleDbSelectMapping.Parameters["KMapID"].Value = kmapID ;
			System.Data.OleDb.OleDbDataReader r = oleDbSelectMapping.ExecuteReader() ;
			if (r.Read()) 
			{
				string transChars = r["TransChars"].ToString() ;
				if (helperKMap.Length != 0)
				{
					// A 255-character buffer is passed for the native call to fill, and its text
					// becomes the result.
					System.Text.StringBuilder str = new System.Text.StringBuilder(255);
					Aksharamala.AksUtils.AksTranslitExW(helperKMap, transChars, str);
					itxChars = str.ToString() ;
				}
				else
				{
					itxChars = transChars ;
				}
			}
			r.Close() ;
			return itxChars ;
		}

		private void addGlyph(IntPtr hdc, IntPtr hFont, string str, string strPrint, ref int i)
		{
			IntPtr hBitmap ;
			// A single character is rendered as a glyph bitmap, while a longer string is laid out
			// as text in a 64x64 box.
			if (str.Length == 1)
			{
				hBitmap = Aksharamala.AksUtils.AksGlyphBitmap(hdc, hFont, str[0]) ;
			}
			else
			{
				hBitmap = Aksharamala.AksUtils.AksTextBitmap(hdc, hFont, str, str.Length, 64, 64) ;
			}
			// If no bitmap is produced, nothing is added and i is not advanced, so image indexes
			// keep no gaps.
			if (hBitmap != IntPtr.Zero)
			{
				Image img = Image.FromHbitmap(hBitmap) ;
				// The GDI handle is released once Image.FromHbitmap has built the managed image.
				SysWin32.Win32API.DeleteObject(hBitmap) ;
				Graphics imgGraphics = Graphics.FromImage(img);
				string itxChars = getItxChars(str) ;
				if (itxChars != null)
				{
					imgGraphics.DrawString(itxChars, this.Font, Brushes.Blue, 0, 0) ;
				}
				imgGraphics.Dispose() ;
				string strLabel = str ;
				// Single code points get their number appended, for example "A (65)".
				// Multi-character strings are passed an empty strPrint and keep a bare label.
				if (strPrint != null && strPrint.Length > 0)
				{
					strLabel += " (" + strPrint + ")" ;
				}
				// The item points at image index i before that image is appended, so i must always
				// equal the image list's count. For example, the third glyph added gets index 2.
				listViewGlyphs.Items.Add(strLabel, i++) ;
				imageListLargeGlyphs.Images.Add(img) ;
			}
		}

		private string chInPrint(char ch, bool showInHex)
		{
			if (showInHex)
			{
				// The hex form has no padding, so U+0915 prints as "0x915".
				return "0x" + ((int) ch).ToString("X") ;
			}
			else
			{
				return ((int) ch).ToString() ;
			}
		}

		/// <summary>
		/// Rebuilds the glyph view for the named keymap. kmapName is stored even when no row is
		/// found, and in that case the list and the other cached fields keep their previous values.
		/// Errors derived from SystemException are shown in a message box, and both connections are
		/// always closed in the finally block.
		/// </summary>
		private void refresh(string kmap)
		{
			Cursor.Current = System.Windows.Forms.Cursors.WaitCursor ;
			try 
			{
				kmapName = kmap ;
				oleDbSelect.Parameters["Name"].Value = kmapName ;
				oleDbConnection.Open() ;
				oleDbConnection2.Open() ;
				// CloseConnection closes oleDbConnection when r is closed, which is why it is
				// opened again before the multi-character query.
				System.Data.OleDb.OleDbDataReader r = oleDbSelect.ExecuteReader(CommandBehavior.CloseConnection) ;
				if (r.Read()) 
				{
					imageListLargeGlyphs.Images.Clear() ;
					listViewGlyphs.Clear() ;
					fontName = r["FontName"].ToString() ;
					kmapID = (int) r["ID"] ;
					helperKMap = r["HelperKMap"].ToString() ;
					strComment = r["Comments"].ToString() ;
					int rangeFrom = (int) r["RangeFrom"] ;
					int rangeTo = (int) r["RangeTo"] ;
					Graphics imgGraphics = Graphics.FromHwnd(this.Handle) ;
					IntPtr hdc = imgGraphics.GetHdc() ;
					IntPtr hFont = Aksharamala.AksUtils.AksSelectFont(hdc, fontName, 36) ;
					bool validateCodepoints = false ;
					// If the registry key or value is missing, the exception is swallowed and
					// validation stays off.
					try
					{
						Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser ;
						rk = rk.OpenSubKey("Software\\Ixlevex\\Aksharamala\\Keymap") ;
						validateCodepoints = ((int)rk.GetValue("Validate Codepoints") == 1);
					}
					catch(Exception)
					{
					}
					int i = 0 ;
					// Ranges that start above 0xFF are labelled in hex. For example, a range of
					// 0x900 to 0x97F tries 128 code points, all labelled like "0x915".
					bool showInHex = rangeFrom > 0xFF ;
					short spaceGlyphIndex = 0;
					if (validateCodepoints)
					{
						spaceGlyphIndex = Aksharamala.AksUtils.AksGlyphIndex(hdc, 32);
					}
					for(char ch = (char) rangeFrom; ch <= rangeTo; ch++) 
					{
						short glyphIndex = 0;
						if (validateCodepoints)
						{
							glyphIndex = Aksharamala.AksUtils.AksGlyphIndex(hdc, ch);
						}
						// With validation on, code points whose glyph index is 0 or equal to the
						// space's glyph index are skipped.
						if (!validateCodepoints || (glyphIndex != 0 && glyphIndex != spaceGlyphIndex))
						{
							addGlyph(hdc, hFont, "" + ch, chInPrint(ch, showInHex), ref i) ;
						}
					}
					// For ranges reaching beyond 0xFF, zero width non-joiner (U+200C) and zero
					// width joiner (U+200D) are always appended. They are added without
					// validation.
					if (rangeTo > 0xFF)
					{
						char ch = (char) 0x200C ;
						addGlyph(hdc, hFont, "" + ch, chInPrint(ch, showInHex), ref i) ;
						ch = (char) 0x200D ;
						addGlyph(hdc, hFont, "" + ch, chInPrint(ch, showInHex), ref i) ;
					}
					r.Close() ;
					oleDbConnection.Open() ;
					// Adds one item for every mapping whose FontChars is longer than one
					// character, after the single code points.
					oleDbMultiChar.Parameters["KMapID"].Value = kmapID ;
					System.Data.OleDb.OleDbDataReader r2 = oleDbMultiChar.ExecuteReader();
					while (r2.Read()) 
					{
						string ch = r2["FontChars"].ToString() ;
						addGlyph(hdc, hFont, ch, "", ref i) ;
					}	
					r2.Close();
					SysWin32.Win32API.DeleteObject(hFont) ;
					imgGraphics.ReleaseHdc(hdc) ;
					imgGraphics.Dispose() ;
				}
			}
			catch(System.SystemException ex)
			{
				MessageBox.Show(ex.Message) ;
			}
			finally
			{
				oleDbConnection.Close() ;
				oleDbConnection2.Close() ;
			}
			Cursor.Current = System.Windows.Forms.Cursors.Default ;
		}

		private void listViewGlyphs_ItemActivate(object sender, System.EventArgs e)
		{
			// Under Mono a double-click on the list activates it even when no glyph is selected.
			if (listViewGlyphs.SelectedItems.Count == 0)
			{
				return ;
			}
			string strGlyphs = "" ;
			// Each label's first space-separated token is the glyph text without its " (code)"
			// suffix. For example, "क (0x915)" gives "क". Several selections are concatenated in
			// selection order.
			for (int i = 0; i < listViewGlyphs.SelectedItems.Count; i++)
			{
				strGlyphs += listViewGlyphs.SelectedItems[i].Text.Split(' ')[0] ;
			}
			MappingsForm mappingsForm = new MappingsForm(kmapID, fontName, strGlyphs, helperKMap) ;
			mappingsForm.ShowDialog(this) ;
		}

		private string kmapFileComment(string strComment)
		{
			// The first line becomes the title and each later line becomes an indented history
			// entry. The block is framed by two rows of 67 '=' and followed by a blank line.
			// Splitting on '\n' alone keeps any '\r' at the end of each piece.
			string[] arrComment = strComment.Split('\n') ;
			if (arrComment.Length == 0)
			{
				return "" ;
			}
			string strFileComment = 
				KMapUtils.makeComment(new String('=', 67)) +
				KMapUtils.makeComment(arrComment[0]) +
				KMapUtils.makeComment("") +
				KMapUtils.makeComment("History:") ;
			for (int i = 1; i < arrComment.Length; i++)
			{
				strFileComment += KMapUtils.makeComment(" " + arrComment[i]) ;
			}
			strFileComment += KMapUtils.makeComment(new String('=', 67)) ;
			strFileComment += "\r\n";
			return strFileComment ;
		}
		
		/// <summary>
		/// Builds the keyword lines in a fixed order: id, name, virama, icons, language, scheme,
		/// encoding. For a Regular export named "Tamil", this gives id "tamil", name "Tamil
		/// Transliteration (Beta!)" and empty virama, scheme and encoding.
		/// </summary>
		private string kmapFileHeader(int iconEn, int iconDi, byte exportType, System.Data.OleDb.OleDbDataReader rKMap, System.Data.OleDb.OleDbDataReader rMappings)
		{
			string strName = rKMap["Name"].ToString() ;
			string strId = strName.ToLower() ;
			string strVirama = "" ;
			string strEncoding = "" ;
			string strScheme = "" ;
			// A Reversliteraton export prefixes "r" to the id and fills in the virama, scheme and
			// encoding keywords. A Regular one only changes the name.
			if ((KMapTypes) exportType == KMapTypes.Reversliteraton)
			{
				strId = "r" + strId ;
				strName += " Reversliteration (Beta!)" ;
				strVirama = "0x0, smart" ;
				strScheme= rKMap["FontName"].ToString();
				strEncoding = "ITRANS" ;
			}
			else if ((KMapTypes) exportType == KMapTypes.Regular)
			{
				strName += " Transliteration (Beta!)" ;
			}
			string strFileHeader = 
				KMapUtils.makeKeyword("id",       strId) + 
				KMapUtils.makeKeyword("name",     strName) + 
				KMapUtils.makeKeyword("virama",  strVirama) + 
				KMapUtils.makeKeyword("icons",    iconEn + ", " + iconDi) + 
				KMapUtils.makeKeyword("language", rKMap["KMapLanguage"].ToString()) + 
				KMapUtils.makeKeyword("scheme",  strScheme) + 
				KMapUtils.makeKeyword("encoding", strEncoding) ;
			return strFileHeader;
		}

		private string kmapReverslitMappings(System.Data.OleDb.OleDbDataReader rMappings, string vowelSignA)
		{
			// charsProcessed and current_v_typ are shared across all helper calls for the whole
			// export, so earlier rows affect how later ones are written.
			char current_v_typ = 'i';
			System.Collections.Specialized.StringDictionary charsProcessed
				= new System.Collections.Specialized.StringDictionary();
			string strVowelSigns = "\r\n" + KMapUtils.makeComment("=*= vowel signs\r\n") + "\r\n";
			string strVowels = "\r\n" + KMapUtils.makeComment("=*= vowels\r\n") + "\r\n";
			string strConsonants	=  "\r\n" + KMapUtils.makeComment("=*= consonants\r\n") + "\r\n";
			string strOtherSigns = "\r\n" + KMapUtils.makeComment("=*= others\r\n") + "\r\n";
			// Rows arrive ordered by CharType descending. Each row is placed in one of four
			// sections, and the sections are emitted as vowel signs, vowels, consonants, others
			// whatever the row order. Prefix vowel rows go to vowel signs and "Consonant Before
			// Consonant" rows go to consonants. Rows of any other type are dropped.
			while (rMappings.Read())
			{
				switch (rMappings["CharTypeAsString"].ToString())
				{
					case "Vowel Sign":
						strVowelSigns += KMapUtils.makeMapping(rMappings, 'v') ;
						break ;
					case "Vowel Letter":
						strVowels += KMapUtils.makeMapping(rMappings, 'v') ;
						break ;
					case "Consonant":
						strConsonants += 
							KMapUtils.makeFullConsonant(rMappings, 'a', charsProcessed) ;
						break ;
					case "Half Consonant":
						strConsonants += 
							KMapUtils.makeHalfConsonant(rMappings, 'a', charsProcessed, vowelSignA) ;
						break ;
					case "Other":
						strOtherSigns += KMapUtils.makeOther(rMappings, 'o') ;
						break ;
					case "Vowel Before Consonant":
						strVowelSigns += 
							KMapUtils.makePrefixVowelSign(rMappings, charsProcessed, ref current_v_typ) ;
						break ;
					case "Consonant Before Consonant":
						strConsonants += 
							KMapUtils.makePrefixVowelSign(rMappings, charsProcessed, ref current_v_typ) ;
						break ;
					default:
						break ;
				}
			}
			return KMapUtils.makeKeyword("others", null) + 
				strVowelSigns + strVowels + strConsonants +	strOtherSigns + 
				KMapUtils.makeKeyword("end", null);
		}

		private string kmapRegularMappings(System.Data.OleDb.OleDbDataReader rMappings)
		{
			string strMappings = KMapUtils.makeKeyword("others", null);
			while (rMappings.Read())
			{
				// The transliteration gives the font characters, typed by the row's CharType name.
				string charType = rMappings["CharTypeAsString"].ToString() ;
				// For example, "Vowel Sign" maps to 'v', "Half Consonant" to 'a', and "Other" to
				// 'o'.
				char typ = charType.StartsWith("Vowel") ? 'v' : (charType.EndsWith("Consonant") ? 'a' : 'o') ;
				strMappings += 
					KMapUtils.makeMapping(rMappings["TransChars"].ToString(), rMappings["FontChars"].ToString(), typ) ;
			}
			strMappings += KMapUtils.makeKeyword("end", null);
			return strMappings ;
		}

		/// <summary>
		/// Returns the chosen file name, or null when the dialog is cancelled, the stream cannot be
		/// written, or the keymap row is not found. The comment is written before any database
		/// access. getFontChars runs before the connections are opened, because it opens
		/// oleDbConnection2 itself.
		/// </summary>
		private string kmapSave(int iconEn, int iconDi, byte exportType)
		{
			// open a file for writing
			SaveFileDialog saveFileDialog = new SaveFileDialog ();
			saveFileDialog.Filter = "Keymap Source files (*.akt)|*.akt|All files (*.*)|*.*";
			saveFileDialog.FilterIndex = 1;
			saveFileDialog.RestoreDirectory = true ;
			if (saveFileDialog.ShowDialog() != DialogResult.OK)
			{
				return null;
			}
			string fileName = saveFileDialog.FileName;
			System.IO.Stream stream = saveFileDialog.OpenFile();
			if (stream.CanWrite == false)
			{
				return null;
			}
			System.IO.BinaryWriter bw = new System.IO.BinaryWriter(stream);
			
			// write comment
			KMapUtils.writeString(bw, kmapFileComment(strComment)) ;

			// get vowel sign a: this is the font character against "a" in current kmap
			string vowelSignA = null;
			if ((KMapTypes) exportType == KMapTypes.Reversliteraton)
			{
				vowelSignA = getFontChars("a") ;
			}

			// write header
			oleDbSelect.Parameters["Name"].Value = kmapName ;
			oleDbAllMappings.Parameters["KMapID"].Value = kmapID ;
			oleDbConnection.Open() ;
			oleDbConnection2.Open() ;
			System.Data.OleDb.OleDbDataReader rKMap = 
				oleDbSelect.ExecuteReader(CommandBehavior.CloseConnection) ;
			// Two readers are open at once, each on its own connection. With CloseConnection,
			// closing a reader also closes its connection.
			System.Data.OleDb.OleDbDataReader rMappings = 
				oleDbAllMappings.ExecuteReader(CommandBehavior.CloseConnection) ;
			if (rKMap.Read()) 
			{
				KMapUtils.writeString(bw, 
					kmapFileHeader(iconEn, iconDi, exportType, rKMap, rMappings)) ;

				rKMap.Close() ;
				
				// write mappings
				switch ((KMapTypes) exportType)
				{
					case KMapTypes.Regular: 
						KMapUtils.writeString(bw, 
							kmapRegularMappings(rMappings)) ;
						break ;
					case KMapTypes.Reversliteraton: 
						KMapUtils.writeString(bw, 
							kmapReverslitMappings(rMappings, vowelSignA)) ;
						break ;
				}

				rMappings.Close();
			}
			else
			{
				MessageBox.Show("No keymap is currently open", "Error", 
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
				fileName = null ;
			}

			// close the file
			bw.Close();
			stream.Close();
			oleDbConnection.Close() ;
			oleDbConnection2.Close() ;
			return fileName ;
		}

		private void menuKMapExport_Click(object sender, System.EventArgs e)
		{
			if (!Aksharamala.AksUtils.AksIsActivatedLicense())
			{
				MessageBox.Show("Usage of this product requires a activated Aksharamala license!");
				return;
			}
			// Nothing is exported until some keymap has been loaded through refresh.
			if (kmapID == -1)
			{
				return ;
			}
			ExportForm exportForm = new ExportForm() ;
			DialogResult dlgResult = exportForm.ShowDialog();
			// Only Cancel stops the export. Other results continue, but only OK also opens the
			// saved file through the shell.
			if (dlgResult == DialogResult.Cancel)
			{
				return ;
			}
			int iconEn, iconDi ;
			byte exportType ;
			exportForm.exportOptions(out iconEn, out iconDi, out exportType) ;
			string fileName = kmapSave(iconEn, iconDi, exportType) ;
			if (fileName == null)
			{
				return ;
			}
			if (dlgResult == DialogResult.OK)
			{
				try
				{
					System.Diagnostics.Process.Start(fileName) ;
				}
				catch(Exception ex)
				{
					MessageBox.Show(ex.Message) ;
				}
			}
			// This message is shown even if opening the file failed above.
			MessageBox.Show("Keymap is successfully created.", "Aksharamala Keymap Creator", MessageBoxButtons.OK, MessageBoxIcon.Information) ;
		}

		private void menuViewRefresh_Click(object sender, System.EventArgs e)
		{
			// Rebuilds the view from the database's current contents using the last name passed to
			// refresh.
			refresh(this.kmapName) ;
		}
	}
}
