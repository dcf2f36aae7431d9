/*
 * Holds shared UI colours and every path and connection string, each derived from one data folder.
 * Static readonly fields are initialised once, in the order they appear, when the class is first
 * used, so every path built from DatabaseDirectory sees it already set. GetLuceneIndexPaths caches
 * the judgement index folders that hold a Lucene commit. InvalidateLuceneIndexPath clears that
 * cache so the next call checks the disk again.
 */
using System.Drawing;
using System.IO;

namespace Talromex.Utilities;

/// <summary>
/// The program's colours, and where it keeps its data: everything lives under the user's local
/// application data folder, in TALROMEX.
/// </summary>
public static class AppConstants
{
    /// <summary>
    /// Color.FromArgb with three arguments gives opaque colours, with alpha 255. SidebarDark and
    /// DarkBlue have the same RGB value under two names.
    /// </summary>
    public static readonly Color White = Color.FromArgb(255, 255, 255);
    public static readonly Color ContentBg = Color.FromArgb(244, 246, 250);
    public static readonly Color SidebarDark = Color.FromArgb(15, 42, 87);
    public static readonly Color SidebarDarker = Color.FromArgb(10, 30, 64);
    public static readonly Color SidebarHover = Color.FromArgb(30, 65, 115);
    public static readonly Color SidebarSelected = Color.FromArgb(45, 85, 145);
    public static readonly Color SidebarText = Color.FromArgb(200, 210, 225);
    public static readonly Color TextDark = Color.FromArgb(33, 37, 41);
    public static readonly Color TextMuted = Color.FromArgb(108, 117, 125);
    public static readonly Color CardBorder = Color.FromArgb(222, 226, 230);
    public static readonly Color LinkBlue = Color.FromArgb(13, 110, 253);
    public static readonly Color Gold = Color.FromArgb(212, 175, 55);
    public static readonly Color DarkBlue = Color.FromArgb(15, 42, 87);
    public static readonly Color LightPanel = Color.FromArgb(248, 249, 251);
    public static readonly Color AccentBlue = Color.FromArgb(37, 99, 235);
    public static readonly Color AccentGreen = Color.FromArgb(22, 163, 74);
    public static readonly Color AccentAmber = Color.FromArgb(217, 119, 6);
    public static readonly Color AccentPurple = Color.FromArgb(124, 58, 237);
    public static readonly Color AccentTeal = Color.FromArgb(13, 148, 136);
    public static readonly Color AccentRed = Color.FromArgb(220, 38, 38);
    public static readonly Color AccentOrange = Color.FromArgb(234, 88, 12);

    /// <summary>
    /// On Windows this resolves under the user's %LOCALAPPDATA% folder. Nothing here creates the
    /// folder.
    /// </summary>
    public static readonly string DatabaseDirectory = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TALROMEX");

    /// <summary>
    /// This field must stay below DatabaseDirectory, because static initialisers run in textual
    /// order. If it moved above, DatabaseDirectory would still be null and Path.Combine would throw
    /// ArgumentNullException while the type initialises.
    /// </summary>
    public static readonly string ClientDocumentsDirectory = Path.Combine(DatabaseDirectory, "ClientDocuments");

    /// <summary>
    /// A "Data Source=" connection string pointing at talromex.db inside the data folder.
    /// </summary>
    public static readonly string ConnectionString = "Data Source=" + Path.Combine(DatabaseDirectory, "talromex.db");

    /// <summary>The judgement server that Update Record reads.</summary>
    public const string MySqlConnectionString = "Server=localhost;Port=3306;Database=talromex;User ID=talromex;Password=talromex;";

    /// <summary>
    /// These are plain file paths; none of these fields creates or checks its file.
    /// </summary>
    public static readonly string RegistrationFilePath = Path.Combine(DatabaseDirectory, "registration.dat");
    public static readonly string ClockStateFilePath = Path.Combine(DatabaseDirectory, "clock.dat");
    public static readonly string DemoLedgerFilePath = Path.Combine(DatabaseDirectory, "demo.dat");
    public static readonly string CaseIndexSyncFilePath = Path.Combine(DatabaseDirectory, "case_index_sync.txt");

    /// <summary>
    /// Combining three parts gives DatabaseDirectory/Index/Judgements. The citation and act indexes
    /// sit beside it under the same Index folder.
    /// </summary>
    public static readonly string LuceneIndexPath = Path.Combine(DatabaseDirectory, "Index", "Judgements");
    /// <summary>
    /// This is the same folder as LuceneIndexPath, so writing and reading the judgement index use
    /// one location.
    /// </summary>
    public static readonly string JudgementIndexWritePath = LuceneIndexPath;
    public static readonly string CitationIndexPath = Path.Combine(DatabaseDirectory, "Index", "Citations");
    public static readonly string ActsIndexPath = Path.Combine(DatabaseDirectory, "Index", "Acts");

    /// <summary>An optional local copy of tbljudgement, read before the server.</summary>
    public static readonly string JudgementDbPath = Path.Combine(DatabaseDirectory, "judgements.db");
    /// <summary>
    /// With Mode=ReadOnly, Microsoft.Data.Sqlite opens the file without writing to it and does not
    /// create it, so opening fails when judgements.db is absent.
    /// </summary>
    public static readonly string JudgementConnectionString = "Data Source=" + JudgementDbPath + ";Mode=ReadOnly";

    /// <summary>
    /// Null means the list is not computed yet or has been invalidated. GetLuceneIndexPaths keeps a
    /// folder only if it exists and contains a file whose name starts with "segments", the name
    /// Lucene gives its commit files. An empty list is not null, so ??= also caches it. If the
    /// first call comes before any index is built, a later build stays invisible until
    /// InvalidateLuceneIndexPath is called.
    /// </summary>
    private static IReadOnlyList<string>? _luceneIndexPaths;

    /// <summary>
    /// The judgement index folders that hold a committed index; cached until
    /// InvalidateLuceneIndexPath.
    /// </summary>
    public static IReadOnlyList<string> GetLuceneIndexPaths() =>
        _luceneIndexPaths ??= new[] { LuceneIndexPath }
            .Where(p => Directory.Exists(p) && Directory.GetFiles(p, "segments*").Length > 0)
            .ToList();

    /// <summary>
    /// Call this after writing an index so that the next GetLuceneIndexPaths call rescans the
    /// folder.
    /// </summary>
    public static void InvalidateLuceneIndexPath() => _luceneIndexPaths = null;
}
