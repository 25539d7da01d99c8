/*
 * A Windows Forms viewer that draws a 19×19 Go board out of picture boxes and replays move strings
 * read from a comma-separated file. On load it reads the stone and marker images from an image
 * directory and builds the board cells. Opening a file fills the record list and keeps each
 * record's move string. Picking a record parses that string onto the board, and any variation
 * moves are listed separately so each can be replayed as a position. The virtual hooks near the
 * end do nothing or little here, so a subclass can add marks, a local mode and events.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text.RegularExpressions;

using System.IO;
using System.Text;
using System.Diagnostics;

namespace kentou
{
	public class kentou : System.Windows.Forms.Form
	{
		protected System.Windows.Forms.Button button1;
		protected System.Windows.Forms.ListBox kflist;
		/// <summary>
		/// Board cells indexed [column][row]; row 0 is the top edge.
		/// </summary>
		protected MyPbox[][] pbs;
		/// <summary>
		/// 30 base images, indexed by position category × 3 + colour index from getPos and getPos2.
		/// </summary>
		protected System.Windows.Forms.PictureBox[] pb1;
		/// <summary>
		/// Numbered-stone images 0..31; slot 0 holds the current-move marker image for each colour.
		/// </summary>
		protected System.Windows.Forms.PictureBox[] pbb;
		protected System.Windows.Forms.PictureBox[] pbw;
		protected string[] kfs;
		/// <summary>
		/// Prefixes of the current move string, one per variation move, filled by upBan and read
		/// back by telist selection.
		/// </summary>
		protected string[] ukfs;
		protected string retu;
		protected string bw;
		/// <summary>
		/// True while inside "(" … ")" in a move string; moves there clear the intersection instead
		/// of placing a stone.
		/// </summary>
		protected bool kk;
		/// <summary>
		/// When true, upBan marks the last main-line stone; false until the first record is
		/// selected.
		/// </summary>
		protected bool maru;
		protected string igohome;
		protected string fnm;
		
		protected System.Windows.Forms.MenuItem menuItem1;
		protected System.Windows.Forms.MenuItem fopen;
		protected System.Windows.Forms.MainMenu menu;
		
		protected System.Windows.Forms.OpenFileDialog ofd;
		protected System.Windows.Forms.ListBox telist;
		protected string kf;
		
		protected int kfcnt;
		/// <summary>
		/// Set when an image file is missing; upBan then leaves the board untouched.
		/// </summary>
		protected bool imger;
		
		protected string dfnm;

		protected System.Windows.Forms.SaveFileDialog sfd;
		
		protected System.Windows.Forms.TextBox cm;
		
		protected string md5;
		
		protected System.ComponentModel.Container components = null;
		
/********************************************************
 ********************************************************
 * ソースの先頭
 ********************************************************
 ********************************************************/
		
		public string defurl = "";
		public string kentouurl = "http://review-site.example/kentou/";

		public string kentoumirror = "https://review-mirror.example/index.html";

		/// <summary>
		/// The subclass hooks inicom and inicom0 run before the controls exist. The file name is
		/// only stored here and opened later in Form1_Load.
		/// </summary>
		public kentou(string dfnm0)
		{
			inicom();
			inicom0();

			InitializeComponent();
			
			dfnm = dfnm0;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		protected void InitializeComponent()
		{
			this.button1 = new System.Windows.Forms.Button();
			this.kflist = new System.Windows.Forms.ListBox();
			this.menu = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.fopen = new System.Windows.Forms.MenuItem();
			this.ofd = new System.Windows.Forms.OpenFileDialog();
			this.telist = new System.Windows.Forms.ListBox();
			this.sfd = new System.Windows.Forms.SaveFileDialog();
			this.cm = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(552, 328);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(120, 40);
			this.button1.TabIndex = 0;
			this.button1.Text = "ブラウザで表示";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// kflist
			// 
			this.kflist.ItemHeight = 12;
			this.kflist.Location = new System.Drawing.Point(480, 8);
			this.kflist.Name = "kflist";
			this.kflist.Size = new System.Drawing.Size(240, 316);
			this.kflist.TabIndex = 2;
			this.kflist.SelectedIndexChanged += new System.EventHandler(this.kflist_SelectedIndexChanged);
			// 
			// menu
			// 
			this.menu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.menuItem1});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.fopen});
			this.menuItem1.Text = "ファイル";
			// 
			// fopen
			// 
			this.fopen.Index = 0;
			this.fopen.Text = "開く";
			this.fopen.Click += new System.EventHandler(this.menuItem2_Click);
			// 
			// telist
			// 
			this.telist.ItemHeight = 12;
			this.telist.Location = new System.Drawing.Point(480, 328);
			this.telist.Name = "telist";
			this.telist.Size = new System.Drawing.Size(64, 136);
			this.telist.TabIndex = 3;
			this.telist.SelectedIndexChanged += new System.EventHandler(this.telist_SelectedIndexChanged);
			// 
			// cm
			// 
			this.cm.Location = new System.Drawing.Point(552, 376);
			this.cm.Multiline = true;
			this.cm.Name = "cm";
			this.cm.Size = new System.Drawing.Size(168, 88);
			this.cm.TabIndex = 8;
			this.cm.Text = "";
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(728, 475);
			this.Controls.Add(this.cm);
			this.Controls.Add(this.telist);
			this.Controls.Add(this.kflist);
			this.Controls.Add(this.button1);
			this.Menu = this.menu;
			this.Name = "kentou";
			this.Text = "囲碁さくさく検討";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Sorts an intersection into an image category: corners 0–3, the nine star points (3, 9
		/// and 15 on both axes) 4, edges 5–8 and the interior 9. Each category has its own b/n/w
		/// images.
		/// </summary>
		protected int getPos(int c, int r)
		{
			if( c==0 && r==0 ) {
				return 0;
			} else if( c ==18 && r==0 ) {
				return 1;
			} else if( c ==0 && r==18 ) {
				return 2;
			} else if( c ==18 && r==18 ) {
				return 3;
			} else if( (c==3 || c ==9 || c==15) && (r==3 || r ==9 || r==15) ) {
				return 4;
			} else if( r==0 ) {
				return 5;
			} else if( r==18 ) {
				return 6;
			} else if( c==0 ) {
				return 7;
			} else if( c==18 ) {
				return 8;
			} else {
				return 9;
			}
		}

		/// <summary>
		/// "b" gives 0, "n" (empty) gives 1, and any other value counts as white and gives 2; this
		/// matches the load order in pb1.
		/// </summary>
		protected int getPos2( string bwn )
		{
			if( bwn == "b" ) {
				return 0;
			} else if( bwn == "n" ) {
				return 1;
			} else {
				return 2;
			}
		}

		protected string getFnm( int pos, string bwn )
		{
			string rtn = igohome + "/img/";
			if( pos == 0 ) {
				rtn = rtn + "lu";
			} else if( pos == 1 ) {
				rtn = rtn + "ru";
			} else if( pos == 2 ) {
				rtn = rtn + "ld";
			} else if( pos == 3 ) {
				rtn = rtn + "rd";
			} else if( pos == 4 ) {
				rtn = rtn + "st";
			} else if( pos == 5 ) {
				rtn = rtn + "u";
			} else if( pos == 6 ) {
				rtn = rtn + "d";
			} else if( pos == 7 ) {
				rtn = rtn + "l";
			} else if( pos == 8 ) {
				rtn = rtn + "r";
			} else {
				rtn = rtn + "n";
			}
			rtn = rtn + bwn + ".png";
			return rtn;
		}

		protected void setBw()
		{
			if( bw == "w" ) {
				bw = "b";
			} else {
				bw = "w";
			}
		}

		protected string getMfnm( int num, string bw0 )
		{
			string rtn = igohome + "/img/";
			rtn = rtn + bw0 + num + ".png";
			return rtn;
		}

		protected void upImg( int col, int row, string bwn )
		{
			// The image depends on both the cell's place on the board and the stone colour, e.g.
			// (0,0) white → 0*3+2 = pb1[2].
			pbs[col][row].Image = pb1[getPos(col,row)*3+getPos2(bwn)].Image;
			if( bwn == "w") {
				// bn keeps "w" for white, "y" for black and "z" for empty. mk is reset, so old
				// marks are dropped.
				pbs[col][row].bn = bwn;
			} else if( bwn == "b") {
				pbs[col][row].bn = "y";
			} else {
				pbs[col][row].bn = "z";
			}
			pbs[col][row].mk = "-";
		}

		protected Image getNmimg( string bw0, int num0 )
		{
			if( bw0 == "b") {
				return pbb[num0].Image;
			} else {
				return pbw[num0].Image;
			}
		}

		/// <summary>
		/// Draws a numbered stone. num 0 draws the marker image and sets mk "o" but leaves bn
		/// unchanged. For num 1..31, bn gets the matching character from hmq, so 10 becomes "a".
		/// </summary>
		protected void upNimg( int col, int row, string bw0, int num )
		{
			string hmq = "0123456789abcdefghijklmnopqrstuv";
			pbs[col][row].Image = getNmimg( bw0, num );
			if( bw0 == "b" ) {
				if( num > 0 ) pbs[col][row].mk = "y";
			} else {
				if( num > 0 ) pbs[col][row].mk = "w";
			}
			if( num > 0 ) {
			  pbs[col][row].bn = hmq.Substring( num, 1 );
			} else {
			  pbs[col][row].mk = "o";
			}
		}

		/// <summary>
		/// Clears the board and replays kf from black's first move. A column letter from retu
		/// (which has no "i") is followed by a row 1–19, and the row maps to index 19−n. For
		/// example, in "d16q4", d16 puts black at (3,3) and q4 puts white at (15,15). "p" without
		/// digits is a pass, and a "u" switches every later move to a numbered variation stone.
		/// </summary>
		protected void upBan()	// 盤面に反映
		{
			int col, i, pos, npos;
			string kfc, bwn;
			bool henka = false;
			int fix_col = -1, fix_row = -1;
			
			Regex r0 = new Regex("^1[0-9]$");
			Regex r1 = new Regex("^[1-9]$");
			Regex ru1 = new Regex("u");
			
			npos = 0;
			
			try {

				if (imger == false) {

					for (i = 0; i < 19; i++) {
						for( col = 0; col < 19; col++) {
							upImg( col, i, "n" );
						}
					}

					bw = "b";
					
					bwn = "b";
					
					// Stops after 32 variation moves, because only numbered images 1..31 exist.
					for (col = 0; col < kf.Length && npos < 32; col++) {
						kfc = kf.Substring(col,1);
						pos = retu.IndexOf(kfc);
						
						if( pos > -1 ) {
							
							// The two-digit form is tried first, so "a10" reads as row 10 and not
							// as "a1" followed by "0". The length check keeps Substring in range.
							if( col + 3 <= kf.Length 
							 && r0.IsMatch(kf.Substring(col+1, 2)) )  {

								i = 19 - System.Convert.ToByte( kf.Substring(col+1, 2) );

								if( kk ) {
									if( henka == false ) {
										upImg( pos, i, "n");
									}
								} else {
									if( henka == true ) { 
										// Stores the prefix before this move with every "u"
										// removed, so ukfs[k+1] ends with variation move k.
										// Replaying it shows that move as a plain main-line stone.
										ukfs[npos] = ru1.Replace(kf.Substring(0,col),"");
										npos ++;
										telist.Items.Add( kf.Substring( col, 3 ) );
										if (npos < 32) {
											upNimg( pos, i, bw, npos );
										}
									} else {
										upImg( pos, i, bw );
										// Remembers the last main-line stone for the marker drawn
										// after the loop.
										fix_col = pos;
										fix_row = i;
									}
									setBw();
									if( henka == false ) {
										// bwn follows only the main line. It ends as the colour to
										// move after the last main-line stone and picks the marker
										// image.
										bwn = bw;
									}
								}

								// Skips the two row digits; the for loop's own col++ moves past
								// the letter.
								col += 2;

							} else if( col + 2 <= kf.Length 
							 && r1.IsMatch(kf.Substring(col+1, 1)) )  {

								i = 19 - System.Convert.ToByte( kf.Substring(col+1, 1) );

								if( kk ) {
									if( henka == false ) {
										upImg( pos, i, "n");
									}
								} else {
									if( henka == true ) { 
										ukfs[npos] = ru1.Replace(kf.Substring(0,col),"");
										npos ++;
										telist.Items.Add( kf.Substring( col, 2 ) );
										if (npos < 32) {
											upNimg( pos, i, bw, npos );
										}
									} else {
										upImg( pos, i, bw );
										fix_col = pos;
										fix_row = i;
									}
									setBw();
									if( henka == false ) {
										bwn = bw;
									}
								}

								col ++;

							} else if( kfc == "p" ) {
								setBw();
							}
						} else if( kfc == "(" ) {
							kk = true;
							
						} else if( kfc == ")" ) {
							kk = false;
							
						} else if( kfc == "u" ) {
							henka = true;

						}
					}
					
					if( henka ) {
						// The final prefix is the whole string without "u", so the last telist
						// item shows the full variation.
						ukfs[npos] = ru1.Replace(kf.Substring(0,col),"");
					}
					
					// The subclass draws its marks after all stones are placed and before the
					// last-move marker.
					upmk();

					if( fix_col != -1 && fix_row != -1 && maru ) {
						upNimg( fix_col, fix_row, bwn, 0 );
					}

				}
			} catch (FileNotFoundException e) {
				String[] kfarr = e.ToString().Split('\r');
				MessageBox.Show(this, kfarr[0],
				"エラー",MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
				imger = true;
			}
		}

		protected void Form1_Load(object sender, System.EventArgs e)
		{
			// Column letters; the index in this string is the board column.
			retu = "abcdefghjklmnopqrst";
			kk = false;
			
			imger = false;
			
			maru = false;

			pbs = new MyPbox[19][];
			
			pb1 = new PictureBox[30];
			
			kfs = new String[1000];
			ukfs = new String[1000];
			
			pbb = new PictureBox[32];
			pbw = new PictureBox[32];
			
			// IGOSK2 names the directory that holds img/; the current directory is used if it is
			// unset.
			igohome = System.Environment.GetEnvironmentVariable("IGOSK2");
			if( igohome == null )
				igohome = ".";

			fnm = igohome+"/img/";
			
			string sk2gmn;
			
			sk2gmn = System.Environment.GetEnvironmentVariable("SK2GMN");
			
			defurl = kentouurl;
			
			// SK2GMN "mir" or "knm" selects the mirror URL; any other value keeps the main URL.
			if( sk2gmn == "mir") {
				defurl = kentoumirror;
			} else if( sk2gmn == "knt") {
				defurl = kentouurl;
			} else if( sk2gmn == "knm") {
				defurl = kentoumirror;
			}
			
			inimk();
			
			int i, j;
			
			for (i = 0;i < 30;i++) {
				pb1[i] = new PictureBox();
			}
			
			try {
				for (i = 0;i < 10;i++) {
					pb1[i*3].Image = Image.FromFile(getFnm(i,"b"));
					pb1[i*3+1].Image = Image.FromFile(getFnm(i,"n"));
					pb1[i*3+2].Image = Image.FromFile(getFnm(i,"w"));
				}
				for (i = 0;i < 19;i++) {
					pbs[i] = new MyPbox[19];
					for (j = 0;j < 19;j++) {
						pbs[i][j] = new MyPbox();
						
						pbs[i][j].Image = pb1[getPos(i,j)*3+getPos2("n")].Image;
						// 25-pixel cells, so the board spans 475 pixels, just left of the list at
						// x=480.
						pbs[i][j].Left = i*25;
						pbs[i][j].Top = j*25;
						pbs[i][j].Width = 25;
						pbs[i][j].Height = 25;
						pbs[i][j].Visible = true;
						
						// The hook runs once per cell before the cell is added to the form.
						evemk( pbs[i][j] );

						this.Controls.Add(pbs[i][j]);
					}
				}

				for (i = 0;i < 32;i++) {
					pbb[i] = new PictureBox();
					pbw[i] = new PictureBox();
					if( i == 0 ) {
						pbb[i].Image = Image.FromFile(fnm + "cuw.png");
						pbw[i].Image = Image.FromFile(fnm + "cub.png");
					} else {
						pbb[i].Image = Image.FromFile(getMfnm(i,"b"));
						pbw[i].Image = Image.FromFile(getMfnm(i,"w"));
					}
				}
				
			} catch (FileNotFoundException ek) {
				String[] kfarr = ek.ToString().Split('\r');
				MessageBox.Show(this, kfarr[0],
				"エラー",MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
				imger = true;
			}
			
			// A single command-line argument is read as a file to open once the form loads.
			if( dfnm != "" ) {
				fread( dfnm );
			}
			
		}

		protected void button1_Click(object sender, System.EventArgs e)
		{
			browser();		// 仮想メソッド
		}

		/// <summary>
		/// getLc switches to the localhost page. Otherwise defurl is opened with the move string as
		/// the kf query value.
		/// </summary>
		protected void browser2(string kf0)
		{
			try {
				if( this.getLc() ) {
					System.Diagnostics.Process.Start("http://localhost/kentou/?kf=" + kf0);
				} else {
					System.Diagnostics.Process.Start( defurl + "?kf=" + kf0);
				}
			} catch (System.Exception e2) {
				// Only the first line of the exception text is shown.
				String[] kfarr = e2.ToString().Split('\r');
				MessageBox.Show(this, kfarr[0] + " 再起動が必要です。",
				"エラー",MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
			}
		}

		protected void kflist_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (kflist.SelectedIndex < 0) return;

			// The comment box gets the part of the record name after its last "|".
			String[] kfarr = kflist.SelectedItem.ToString().Split('|');

			kf = kfs[kflist.SelectedIndex];
			setmd5( kf );
			setmk2( kflist.SelectedIndex );
			cm.Text = kfarr[kfarr.Length-1];

			maruset();

			// The list must be cleared before upBan, because upBan appends each variation move to
			// it.
			telist.Items.Clear();
			inimk2();
			
			upBan();
		}

		protected void menuItem2_Click(object sender, System.EventArgs e)
		{
			// OpenFileDialogクラスのインスタンスを作成
			ofd = new OpenFileDialog();
			
			// ダイアログを表示する
			DialogResult result;
			result = ofd.ShowDialog();
			if (result == DialogResult.OK) {
				inimk2();
				
				fread( ofd.FileName );
			}

		}

		/// <summary>
		/// Reads up to 1000 lines. A line is kept only if it has 2 or 3 comma fields, a name of at
		/// most 200 characters, and move fields limited to the allowed letters, digits and
		/// parentheses. A third field goes to setmk as marks; with two fields setmk gets "". Lines
		/// that fail are skipped without a message.
		/// </summary>
		protected void fread( string ekfnm )
		{
			int cnt;
			string[] kfarr;
			string rec;
		
			Encoding enc = Encoding.Default;
			
			Regex r0 = new Regex("^[a-hj-u0-9\\(\\)]+$");
			
			kflist.Items.Clear();
			StreamReader sr = null;
			try {
				//StreamReaderクラスのインスタンスを作成
				sr = new StreamReader(ekfnm, enc);
				//ファイルの最後まで繰り返す
				rec = sr.ReadLine();
				cnt = 0;
				while (rec != null && cnt < 1000) {
					kfarr = rec.Split(',');
				
					if( kfarr.Length == 2 && kfarr[0].Length <= 200 && r0.IsMatch(kfarr[1])) {
						kflist.Items.Add(kfarr[0]);
						kfs[cnt] = kfarr[1];
						setmk( "", cnt );
						cnt ++;
					}
				
					if( kfarr.Length == 3 && kfarr[0].Length <= 200 && r0.IsMatch(kfarr[1]) && r0.IsMatch(kfarr[2])) {
						kflist.Items.Add(kfarr[0]);
						kfs[cnt] = kfarr[1];
						setmk( kfarr[2], cnt );
						cnt ++;
					}
					//1行読み込む
					rec = sr.ReadLine();
				}
				kfcnt = cnt;
			} catch (System.Exception e2) {
				kfarr = e2.ToString().Split('\r');
				MessageBox.Show(this, kfarr[0],
				"エラー",MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
			} finally {
				//閉じる
				if( sr != null ) sr.Close();
			}

		}

		protected void telist_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (telist.SelectedIndex < 0) return;

			// The +1 offset matches upBan storing each prefix before it increments npos.
			kf = ukfs[telist.SelectedIndex+1];
			upBan();
		}
		
		// 仮想メソッド
		
		public virtual void inicom() {
		}
		
		public virtual void inicom0() {
		}
		
		/// <summary>
		/// Base behaviour uses the remote URL; a subclass can return true for the localhost page.
		/// </summary>
		public virtual Boolean getLc() {
			return false;
		}
		
		public virtual void inimk() {
		}

		public virtual void inimk0() {
		}

		public virtual void inimk2() {
		}

		public virtual void upmk() {
		}

		public virtual void setmd5( String kf ) {
		}

		public virtual void setmk( String mk, int idx ) {
		}

		public virtual void setmk2( int idx ) {
		}
		
		public virtual void evemk( MyPbox mpb ) {
		}

		/// <summary>
		/// Called on each record selection, so from then on the last move is always marked.
		/// </summary>
		public virtual void maruset() {
			maru = true;
		}
		
		public virtual void browser() {
			browser2( kf );
		}

		[STAThread]
		private static void Main(string[] args)
		{
			String kfnm = "";
			if( args.Length == 1 ) kfnm = args[0];

			Application.Run(new kentou(kfnm));

		}
	}

	/// <summary>
	/// A board cell that holds two string codes: bn is the stone or number code and mk is the mark
	/// code, both set by upImg and upNimg.
	/// </summary>
	public class MyPbox : System.Windows.Forms.PictureBox
	{
		public string bn;
		public string mk;
	}
}
