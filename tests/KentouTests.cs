/*
 * Drives the main window through a subclass that exposes its protected lists, text and board
 * points, feeding it temporary record files and checking what it shows. Each test writes lines to
 * a temp file with Records, builds and shows the window with Start, then selects list items and
 * reads back point codes, list entries or the comment text. The static constructor sets IGOSK2
 * before any window is built.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

// Mono's Windows Forms wants one UI thread: the form tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace kentou.Tests
{
	// The main window as Main builds it; the tests read its protected fields through this subclass.
	public class Board : global::kentou.kentou
	{
		public Board(string file) : base(file) { }

		public System.Windows.Forms.ListBox Records { get { return kflist; } }
		public System.Windows.Forms.ListBox Variations { get { return telist; } }
		public string Comment { get { return cm.Text; } }
		/// <summary>
		/// Column first, then row, both zero-based: the tests place a19 at (0, 0) and d16 at (3,
		/// 3).
		/// </summary>
		public string Point(int col, int row) { return pbs[col][row].bn; }
		public void Read(string file) { fread(file); }
	}

	public class KentouTests
	{
		static KentouTests()
		{
			// img/ at the project root, four folders above tests/bin/Debug/net48.
			Environment.SetEnvironmentVariable("IGOSK2",
				Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../..")));
		}

		static string Records(params string[] lines)
		{
			// GetTempFileName creates an empty file, and WriteAllLines overwrites it with one
			// record per line.
			string file = Path.GetTempFileName();
			File.WriteAllLines(file, lines);
			return file;
		}

		static Board Start(string file)
		{
			Board board = new Board(file);
			board.Show();
			return board;
		}

		static string[] Items(System.Windows.Forms.ListBox list)
		{
			// Cast is needed because ListBox.ObjectCollection is non-generic; each item's ToString
			// gives the text compared.
			return list.Items.Cast<object>().Select(o => o.ToString()).ToArray();
		}

		const string Sample = "Variation|3-3 invasion,d16q4q16d4ur17r16q17";

		[Fact]
		public void StartListsTheGoodRecordsInOrder()
		{
			// Only the first and last lines are expected to be listed, in file order: the others
			// lack a comma, hold x4, or carry a 201-character name.
			using (Board board = Start(Records("Game 1|opening,d16q4q16d4c3", "no comma", "Bad,d16x4",
				new string('n', 201) + ",d16", Sample))) {
				Assert.Equal(new[] { "Game 1|opening", "Variation|3-3 invasion" }, Items(board.Records));
			}
		}

		[Fact]
		public void OpenReplacesTheList()
		{
			using (Board board = Start(Records(Sample))) {
				// Reading a second file replaces the list rather than adding to it, and a line
				// with two commas is listed by the text before the first one.
				board.Read(Records("Other,q16", "Marked,d16,q4"));
				Assert.Equal(new[] { "Other", "Marked" }, Items(board.Records));

				// A file that can't be read gives the error dialog, which the timer closes, and no crash.
				string shown = null;
				// While Read waits on the dialog, the timer finds any form other than the board,
				// keeps its title and closes it, so Read can return.
				using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 }) {
					timer.Tick += (s, e) => {
						System.Windows.Forms.Form box = System.Windows.Forms.Application.OpenForms
							.Cast<System.Windows.Forms.Form>().FirstOrDefault(f => f != board);
						if (box != null) { shown = box.Text; box.Close(); }
					};
					timer.Start();
					board.Read(Path.Combine(Path.GetTempPath(), "no such records file.txt"));
				}
				Assert.Equal("エラー", shown);
			}
		}

		[Fact]
		public void PickARecordDrawsItsMovesCommentAndVariation()
		{
			using (Board board = Start(Records("Game 1|opening,d16q4q16d4c3", Sample))) {
				// Index 1 is the Sample record: d16 and q4 land at (3, 3) and (15, 15), and the
				// variation moves r17 and q17 are labelled 1 and 3.
				board.Records.SelectedIndex = 1;
				Assert.Equal("y", board.Point(3, 3));
				Assert.Equal("w", board.Point(15, 15));
				Assert.Equal("3-3 invasion", board.Comment);
				Assert.Equal(new[] { "r17", "r16", "q17" }, Items(board.Variations));
				Assert.Equal("1", board.Point(16, 2));
				Assert.Equal("3", board.Point(15, 2));
			}
		}

		[Fact]
		public void PickAVariationMoveShowsTheLineThroughIt()
		{
			using (Board board = Start(Records(Sample))) {
				board.Records.SelectedIndex = 0;
				// Index 1 picks r16; r17 and r16 then read as stones, while q17 after it reads z.
				board.Variations.SelectedIndex = 1;
				Assert.Equal("y", board.Point(16, 2));
				Assert.Equal("w", board.Point(16, 3));
				Assert.Equal("z", board.Point(15, 2));
			}
		}

		[Theory]
		[InlineData("mir", "https://review-mirror.example/index.html")]
		[InlineData(null, "http://review-site.example/kentou/")]
		public void ButtonAddressFollowsSK2GMN(string site, string url)
		{
			// Set before the window is built; the finally block clears it so later tests see it
			// unset.
			Environment.SetEnvironmentVariable("SK2GMN", site);
			try {
				using (Board board = Start("")) {
					Assert.Equal(url, board.defurl);
				}
			} finally {
				Environment.SetEnvironmentVariable("SK2GMN", null);
			}
		}

		[Theory]
		[InlineData("a19", 0, 0, "y")]				// two-digit row: a19, not a1 then 9
		[InlineData("d16q4(d16)q16", 3, 3, "z")]	// "(...)" clears its point
		[InlineData("d16q4(d16)q16", 15, 3, "y")]	// and black is still to move
		[InlineData("d16pq4", 15, 15, "y")]			// "p" passes
		public void MoveRules(string moves, int col, int row, string point)
		{
			using (Board board = Start(Records("Rule," + moves))) {
				board.Records.SelectedIndex = 0;
				Assert.Equal(point, board.Point(col, row));
			}
		}
	}
}
