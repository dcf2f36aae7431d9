/*
 * Shows free-text or advanced search results in a grid that can be sorted and filtered by court,
 * and renders the selected hit's judgement in a viewer pane above the grid. A request made before
 * the form loads is held in pending fields and replayed by the Load handler once the viewer is
 * mounted. The viewer is a TX Text Control when its kernel DLL is present, and a read-only
 * RichTextBox otherwise. Selecting a row loads RTF on a worker thread, falls back to generated
 * HTML and then to plain text, and marks the query terms in yellow.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Talromex.Models;
using Talromex.Services;
using Talromex.Utilities;
using TXTextControl;

namespace Talromex.Forms;

/// <summary>
/// Search results screen with an embedded judgement viewer.
/// Selecting a row in the results grid opens the matched judgement in the
/// editor pane above the grid.
/// </summary>
public class SearchResultsForm : BaseForm
{
    /// <summary>
    /// Set once by the constructor. _logger receives the exceptions that the form reports instead
    /// of rethrowing them.
    /// </summary>
    private readonly ILuceneSearchService _searchService;
    private readonly IJudgementRtfStore _rtfStore;
    private readonly IRecentJudgmentService _recentJudgments;
    private readonly IBookmarkService _bookmarks;
    private readonly IExceptionLogger _logger;

    /// <summary>
    /// MountDocumentViewer sets exactly one of _textControl and _fallbackViewer. Both stay null
    /// until the Load handler runs.
    /// </summary>
    private TextControl _textControl;
    private RichTextBox _fallbackViewer;
    /// <summary>
    /// Raised while code sets the query text or the scope radios, so that Scope_CheckedChanged does
    /// not start a search partway through the update.
    /// </summary>
    private bool _suppressScopeReload;
    /// <summary>
    /// Becomes true in the Load handler. Before that, Search, ShowAdvanced and ShowJudgement park
    /// their request in _pendingSearch or _pendingHit instead of running it.
    /// </summary>
    private bool _viewerReady;
    private SearchHit _pendingHit;
    private bool _pendingSearch;
    /// <summary>
    /// The hit shown in the viewer, or null while the prompt is displayed. The header, export,
    /// bookmark and file-name code all read it.
    /// </summary>
    private SearchHit _currentHit;
    /// <summary>
    /// Incremented for each display request. An async load keeps its own copy and drops its result
    /// if the two no longer match after the await.
    /// </summary>
    private int _documentLoadId;
    /// <summary>
    /// When non-null, RunSearch runs the advanced search and ignores the query box.
    /// </summary>
    private AdvancedSearchCriteria _advancedCriteria;
    private bool _isFullscreen;
    /// <summary>
    /// Saved on entering fullscreen and restored on leaving it. They are used only when the form is
    /// top-level.
    /// </summary>
    private FormBorderStyle _savedBorderStyle;
    private FormWindowState _savedWindowState;

    /// <summary>
    /// Sentinel field name. A column whose only field is this one shows the combined parties text
    /// from BuildParties instead of an index value.
    /// </summary>
    private const string PartiesField = "__parties__";

    /// <summary>
    /// Raised while PopulateCourtFilter rebuilds the combo, so its SelectedIndexChanged does not
    /// redraw the grid midway.
    /// </summary>
    private bool _suppressCourtFilter;
    /// <summary>
    /// The unfiltered, unsorted hits of the last result. Court filtering and header sorting are
    /// reapplied from this list without searching again.
    /// </summary>
    private IReadOnlyList<SearchHit> _lastHits = Array.Empty<SearchHit>();
    /// <summary>
    /// -1 means no header sort has been chosen; SortHits then orders by case date, newest first.
    /// </summary>
    private int _sortColumn = -1;
    private bool _sortAscending = true;
    /// <summary>
    /// Terms from the current query. They are used to paint grid cells, mark text in the viewer and
    /// wrap matches in generated HTML. They are cleared when a single judgement is shown.
    /// </summary>
    private IReadOnlyList<string> _highlightTerms = Array.Empty<string>();

    private System.ComponentModel.IContainer components = null;
    private Panel searchPanel = null;
    private Panel searchBox = null;
    private Label lblSearchIcon = null;
    private TextBox txtQuery = null;
    private Button btnSearch = null;
    private Label lblCount = null;
    private Label lblScope = null;
    private RadioButton rbJudgement = null;
    private RadioButton rbHeadnote = null;
    private Label lblCourt = null;
    private ComboBox cboCourt = null;
    private TableLayoutPanel splitLayout = null;
    private Panel editorHost = null;
    private Panel editorHeader = null;
    private Label lblEditorTitle = null;
    private Button btnFullscreen = null;
    private Button btnPdf = null;
    private Button btnPrint = null;
    private Button btnBookmark = null;
    private DataGridView grid = null;
    private Panel statusBar = null;
    private Label lblStatus = null;

    /// <summary>
    /// InitializeComponent must run before BuildColumns, because it creates the grid that
    /// BuildColumns fills.
    /// </summary>
    public SearchResultsForm(
        ILuceneSearchService searchService,
        IJudgementRtfStore rtfStore,
        IRecentJudgmentService recentJudgments,
        IBookmarkService bookmarks,
        IExceptionLogger logger)
    {
        _searchService = searchService;
        _rtfStore = rtfStore;
        _recentJudgments = recentJudgments;
        _bookmarks = bookmarks;
        _logger = logger;
        InitializeComponent();
        BuildColumns();
        grid.CellPainting += Grid_CellPainting;
    }

    /// <summary>
    /// Clears any advanced criteria so that RunSearch takes the free-text path. Setting the radios
    /// fires Scope_CheckedChanged, so the suppress flag wraps those assignments to avoid an early
    /// search with a half-set scope.
    /// </summary>
    public void Search(string term, bool searchHeadnote = false)
    {
        _advancedCriteria = null;
        _suppressScopeReload = true;
        txtQuery.Text = term;
        txtQuery.ReadOnly = false;
        rbHeadnote.Checked = searchHeadnote;
        rbJudgement.Checked = !searchHeadnote;
        _suppressScopeReload = false;
        SetScopeVisible(true);

        // Before Load, the viewer does not exist yet, so the request is remembered and
        // SearchResultsForm_Load runs it.
        if (_viewerReady)
            RunSearch();
        else
            _pendingSearch = true;
    }

    /// <summary>
    /// The query box holds only the read-only description. The scope radios are hidden because the
    /// criteria, not the scope, decide which fields are searched.
    /// </summary>
    public void ShowAdvanced(AdvancedSearchCriteria criteria, string description)
    {
        _advancedCriteria = criteria;
        _suppressScopeReload = true;
        txtQuery.Text = description;
        txtQuery.ReadOnly = true;
        _suppressScopeReload = false;
        SetScopeVisible(false);

        if (_viewerReady)
            RunSearch();
        else
            _pendingSearch = true;
    }

    private void SetScopeVisible(bool visible)
    {
        lblScope.Visible = visible;
        rbJudgement.Visible = visible;
        rbHeadnote.Visible = visible;
    }

    /// <summary>
    /// Mounts the viewer, then replays a parked request. A pending single judgement takes priority
    /// over a pending search, and in that case _pendingSearch is left as it is.
    /// </summary>
    private void SearchResultsForm_Load(object sender, EventArgs e)
    {
        LayoutSearchRow();
        MountDocumentViewer();
        _viewerReady = true;

        if (_pendingHit != null)
        {
            DisplaySingleJudgement(_pendingHit);
        }
        else if (_pendingSearch)
        {
            _pendingSearch = false;
            RunSearch();
        }
    }

    /// <summary>
    /// Stored in _pendingHit first, so that a call made before Load is replayed when the form
    /// loads.
    /// </summary>
    public void ShowJudgement(SearchHit hit)
    {
        _pendingHit = hit;
        if (_viewerReady)
            DisplaySingleJudgement(hit);
    }

    /// <summary>
    /// Fills the grid with just this hit through the same PopulateGrid path a search uses, so
    /// selecting row 0 loads it into the viewer. Highlight terms are cleared because no query
    /// produced this hit.
    /// </summary>
    private void DisplaySingleJudgement(SearchHit hit)
    {
        _pendingHit = null;
        _highlightTerms = Array.Empty<string>();

        string caseNumber = Pick(hit, new[] { "tblcase.case_number_raw", "tblcase.case_number" });
        _suppressScopeReload = true;
        txtQuery.Text = caseNumber;
        _suppressScopeReload = false;

        var result = new SearchResult
        {
            TotalHits = 1,
            Hits = new[] { hit }
        };
        PopulateGrid(result);

        lblCount.Text = "1 judgement";
        lblStatus.Text = string.IsNullOrWhiteSpace(caseNumber)
            ? "Showing the selected judgement."
            : "Showing judgement " + caseNumber + ".";
        // The count label's width changed, and LayoutSearchRow right-aligns it by that width.
        LayoutSearchRow();
    }

    /// <summary>
    /// Prefers the TX Text Control. If creating or configuring it throws, the exception is logged,
    /// the partly built control is disposed and removed, and the RichTextBox is mounted instead.
    /// </summary>
    private void MountDocumentViewer()
    {
        if (CanUseTxTextControl())
        {
            try
            {
                _textControl = new TextControl { Dock = DockStyle.Fill };
                editorHost.Controls.Add(_textControl);
                ApplyPageView();
                // A failure while setting the prompt text is ignored, so that it alone does not
                // switch to the fallback viewer.
                try
                {
                    _textControl.Text = "Select a result below to view the judgement.";
                }
                catch
                {
                }
                lblEditorTitle.Text = string.Empty;
                return;
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(SearchResultsForm));
                _textControl?.Dispose();
                _textControl = null;
                editorHost.Controls.Clear();
            }
        }

        MountFallbackViewer();
    }

    /// <summary>
    /// Called after each document load into the text control. The header reads _currentHit, which
    /// ShowDocument sets before any load starts.
    /// </summary>
    private void FinalizeTxDocument()
    {
        ApplyPageView();
        ApplyHeaderFooter();
    }

    private void ApplyPageView()
    {
        if (_textControl == null) return;
        try
        {
            _textControl.ViewMode = TXTextControl.ViewMode.PageView;
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(SearchResultsForm));
        }
    }

    /// <summary>
    /// The footer names the registered advocate, or the Windows user name when no registration name
    /// is set. A header is written only when the current hit has parties. Otherwise any existing
    /// header is removed, so a previous judgement's parties do not remain.
    /// </summary>
    private void ApplyHeaderFooter()
    {
        if (_textControl == null) return;
        try
        {
            string licensee = ApplicationSession.CurrentRegistration?.AdvocateName;
            if (string.IsNullOrWhiteSpace(licensee))
                licensee = Environment.UserName;

            SetFooterLines(
                "This Product is Licensed to : " + licensee,
                string.Format("© {0} Contoso Software. All rights reserved.", DateTime.Now.Year));

            string parties = _currentHit != null ? BuildParties(_currentHit) : string.Empty;
            if (!string.IsNullOrWhiteSpace(parties))
            {
                SetHeaderLine(parties);
            }
            else
            {
                try
                {
                    _textControl.HeadersAndFooters.Remove(HeaderFooterType.Header);
                }
                catch
                {
                }
            }
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(SearchResultsForm));
        }
    }

    /// <summary>
    /// Removes and re-adds the header so the new text replaces earlier content rather than joining
    /// it.
    /// </summary>
    private void SetHeaderLine(string text)
    {
        if (_textControl == null) return;

        _textControl.HeadersAndFooters.Remove(HeaderFooterType.Header);
        _textControl.HeadersAndFooters.Add(HeaderFooterType.Header);
        HeaderFooter header = _textControl.HeadersAndFooters.GetItem(HeaderFooterType.Header);
        if (header == null) return;

        header.Selection.FontName = "Segoe UI";
        header.Selection.FontSize = 200;
        header.Selection.ParagraphFormat.Alignment = TXTextControl.HorizontalAlignment.Left;
        header.Selection.Bold = true;
        header.Selection.Text = text;
    }

    private void SetFooterLines(string licensedTo, string copyright)
    {
        if (_textControl == null) return;

        _textControl.HeadersAndFooters.Remove(HeaderFooterType.Footer);
        _textControl.HeadersAndFooters.Add(HeaderFooterType.Footer);
        HeaderFooter footer = _textControl.HeadersAndFooters.GetItem(HeaderFooterType.Footer);
        if (footer == null) return;

        footer.Selection.FontName = "Segoe UI";
        footer.Selection.FontSize = 180;
        footer.Selection.ParagraphFormat.Alignment = TXTextControl.HorizontalAlignment.Center;
        footer.Selection.Bold = true;
        footer.Selection.Text = licensedTo;

        // Collapsing the selection to its end makes the next Text assignment insert after the
        // licensee line instead of replacing it.
        footer.Selection.Start += footer.Selection.Length;
        footer.Selection.Length = 0;
        footer.Selection.Bold = false;
        footer.Selection.ParagraphFormat.Alignment = TXTextControl.HorizontalAlignment.Center;
        footer.Selection.Text = "\r\n" + copyright;

        footer.Selection.Start += footer.Selection.Length;
        footer.Selection.Length = 0;
        footer.Selection.ParagraphFormat.Alignment = TXTextControl.HorizontalAlignment.Center;
        footer.Selection.Text = "\r\nPage ";

        footer.Selection.Start += footer.Selection.Length;
        footer.Selection.Length = 0;
        int pageFieldPos = footer.Selection.Start;
        footer.PageNumberFields.Add(new PageNumberField(1, NumberFormat.ArabicNumbers));

        int pageCount = 0;
        try
        {
            // If reading the page count fails, it stays 0, which skips the "/total" suffix.
            pageCount = _textControl.Pages;
        }
        catch
        {
        }

        if (pageCount > 0)
        {
            footer.Selection.Start = pageFieldPos + 1;
            footer.Selection.Length = 0;
            footer.Selection.Text = "/" + pageCount;
        }
    }

    /// <summary>
    /// The text control is used only when txkernel.dll is in the application's base directory. The
    /// check looks at file presence alone.
    /// </summary>
    private static bool CanUseTxTextControl()
    {
        string kernelPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "txkernel.dll");
        return File.Exists(kernelPath);
    }

    private void MountFallbackViewer()
    {
        _fallbackViewer = new RichTextBox
        {
            Dock = DockStyle.Fill,
            ReadOnly = true,
            BorderStyle = BorderStyle.None,
            BackColor = Color.White,
            Font = new Font("Segoe UI", 10f),
            Text = "Select a result below to view the judgement."
        };
        editorHost.Controls.Add(_fallbackViewer);
        lblEditorTitle.Text = string.Empty;
    }

    /// <summary>
    /// Adds one fill-sized column per GridColumns entry, weighted by Weight; 340:180:120 gives the
    /// parties column about 53% of the width. Sort mode is programmatic, so header clicks go
    /// through SortHits rather than the grid's own sort.
    /// </summary>
    private void BuildColumns()
    {
        grid.Columns.Clear();
        grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;

        foreach (var column in GridColumns)
        {
            grid.Columns.Add(new DataGridViewTextBoxColumn
            {
                HeaderText = column.Header,
                AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill,
                FillWeight = column.Weight,
                SortMode = DataGridViewColumnSortMode.Programmatic
            });
        }

        grid.ColumnHeaderMouseClick += Grid_ColumnHeaderMouseClick;
    }

    private void Grid_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        => SearchHighlighter.PaintGridCell(e, _highlightTerms);

    /// <summary>
    /// Clicking the active column flips the direction, and clicking another column sorts it
    /// ascending. Clicks outside the defined columns are ignored.
    /// </summary>
    private void Grid_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
    {
        if (e.ColumnIndex < 0 || e.ColumnIndex >= GridColumns.Length) return;

        if (_sortColumn == e.ColumnIndex)
        {
            _sortAscending = !_sortAscending;
        }
        else
        {
            _sortColumn = e.ColumnIndex;
            _sortAscending = true;
        }
        ApplyView();
    }

    /// <summary>
    /// Suppressing the key press stops the text box from also handling the Enter key.
    /// </summary>
    private void TxtQuery_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Enter)
        {
            e.SuppressKeyPress = true;
            RunSearch();
        }
    }

    private void BtnSearch_Click(object sender, EventArgs e) => RunSearch();

    /// <summary>
    /// A switch fires CheckedChanged on both radios, one unchecking and one checking. Only the
    /// newly checked radio searches, and only when there is query text.
    /// </summary>
    private void Scope_CheckedChanged(object sender, EventArgs e)
    {
        if (_suppressScopeReload) return;
        if (sender is RadioButton radio && radio.Checked && !string.IsNullOrWhiteSpace(txtQuery.Text))
            RunSearch();
    }

    /// <summary>
    /// Rejects an empty query and one made only of stop words. Otherwise it asks the service for at
    /// most 500 hits over the chosen scope's fields. Exceptions are logged and shown in a message
    /// box, and the finally block re-enables the button either way.
    /// </summary>
    private void RunSearch()
    {
        if (_advancedCriteria != null)
        {
            RunAdvancedSearch();
            return;
        }

        string query = txtQuery.Text.Trim();
        if (string.IsNullOrEmpty(query))
        {
            lblStatus.Text = "Please type something to search.";
            txtQuery.Focus();
            return;
        }

        // A query that is empty once stop words are stripped is refused without calling the search
        // service.
        if (string.IsNullOrWhiteSpace(SearchStopWords.StripFromQuery(query)))
        {
            lblStatus.Text = "Please enter a more specific search term.";
            txtQuery.Focus();
            return;
        }

        try
        {
            UseWaitCursor = true;
            btnSearch.Enabled = false;
            lblStatus.Text = "Searching…";
            // DoEvents lets the status text and wait cursor paint before the synchronous search
            // call blocks the UI thread.
            Application.DoEvents();

            string[] fields = rbHeadnote.Checked ? HeadNoteFields : JudgementTextFields;
            string scope = rbHeadnote.Checked ? "Headnote" : "Judgement";

            // Set before PopulateGrid, because populating selects row 0 and starts the viewer load
            // that reads these terms.
            _highlightTerms = SearchHighlighter.ExtractTerms(query);
            SearchResult result = _searchService.FreeTextSearch(query, 500, fields);
            PopulateGrid(result);

            lblCount.Text = string.Format("{0:N0} match(es)", result.TotalHits);
            LayoutSearchRow();
            // For example, 1,234 total hits with 500 returned shows "Showing 500 of 1,234
            // result(s)", followed by the query, scope and elapsed time.
            lblStatus.Text = result.TotalHits == 0
                ? "No records found for \"" + query + "\" in " + scope + "."
                : string.Format("Showing {0:N0} of {1:N0} result(s) for \"{2}\" in {3}  ·  {4} ms",
                    result.Hits.Count, result.TotalHits, query, scope, result.ElapsedMilliseconds);
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(SearchResultsForm));
            lblStatus.Text = "Search failed.";
            MessageBox.Show(ex.Message, "Search Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        finally
        {
            btnSearch.Enabled = true;
            UseWaitCursor = false;
        }
    }

    /// <summary>
    /// Follows the same flow as the free-text path, but caps the result at 200 hits and takes its
    /// terms from the criteria.
    /// </summary>
    private void RunAdvancedSearch()
    {
        if (_advancedCriteria == null) return;

        try
        {
            UseWaitCursor = true;
            btnSearch.Enabled = false;
            lblStatus.Text = "Searching…";
            Application.DoEvents();

            _highlightTerms = SearchHighlighter.ExtractTerms(_advancedCriteria);
            SearchResult result = _searchService.AdvancedSearch(_advancedCriteria, 200);
            PopulateGrid(result);

            lblCount.Text = string.Format("{0:N0} match(es)", result.TotalHits);
            LayoutSearchRow();
            lblStatus.Text = result.TotalHits == 0
                ? "No records match the advanced filters."
                : string.Format("Showing {0:N0} of {1:N0} result(s)  ·  {2} ms",
                    result.Hits.Count, result.TotalHits, result.ElapsedMilliseconds);
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(SearchResultsForm));
            lblStatus.Text = "Search failed.";
            MessageBox.Show(ex.Message, "Search Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        finally
        {
            btnSearch.Enabled = true;
            UseWaitCursor = false;
        }
    }

    /// <summary>
    /// Each new result resets sorting to the default and rebuilds the court list before rendering,
    /// so a sort or court from an earlier search does not carry over.
    /// </summary>
    private void PopulateGrid(SearchResult result)
    {
        _lastHits = result.Hits.ToList();
        _sortColumn = -1;
        _sortAscending = true;
        PopulateCourtFilter(_lastHits);
        ApplyView();
    }

    /// <summary>
    /// Keeps the hits whose court matches the selected one, ignoring case, then sorts them and
    /// redraws the rows. A null combo or a non-string selection counts as "All Courts".
    /// </summary>
    private void ApplyView()
    {
        string court = cboCourt?.SelectedItem as string ?? "All Courts";

        IEnumerable<SearchHit> hits = _lastHits;
        if (court != "All Courts")
            hits = hits.Where(h => string.Equals(Pick(h, CourtFields), court, StringComparison.OrdinalIgnoreCase));

        hits = SortHits(hits);
        RenderRows(hits.ToList());
        UpdateSortGlyphs();
    }

    /// <summary>
    /// With no chosen column, hits are ordered newest date first. Column 2 sorts by parsed date,
    /// and unparsable dates become DateTime.MinValue, so they sort as oldest. Column 1 sorts by
    /// court text and any other column by parties text, both ignoring case.
    /// </summary>
    private IEnumerable<SearchHit> SortHits(IEnumerable<SearchHit> hits)
    {
        if (_sortColumn < 0)
            return hits.OrderByDescending(CaseDateOf);

        if (_sortColumn == 2)
            return _sortAscending ? hits.OrderBy(CaseDateOf) : hits.OrderByDescending(CaseDateOf);

        Func<SearchHit, string> key;
        if (_sortColumn == 1)
            key = h => Pick(h, CourtFields);
        else
            key = BuildParties;

        return _sortAscending
            ? hits.OrderBy(key, StringComparer.OrdinalIgnoreCase)
            : hits.OrderByDescending(key, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Only the active column shows a glyph; with _sortColumn at -1, none does.
    /// </summary>
    private void UpdateSortGlyphs()
    {
        for (int i = 0; i < grid.Columns.Count; i++)
        {
            grid.Columns[i].HeaderCell.SortGlyphDirection = i != _sortColumn
                ? System.Windows.Forms.SortOrder.None
                : _sortAscending ? System.Windows.Forms.SortOrder.Ascending : System.Windows.Forms.SortOrder.Descending;
        }
    }

    /// <summary>
    /// Lists each court once regardless of case, sorted, after "All Courts". The combo is disabled
    /// when no hit names a court, which leaves only "All Courts".
    /// </summary>
    private void PopulateCourtFilter(IReadOnlyList<SearchHit> hits)
    {
        if (cboCourt == null) return;

        string[] courts = hits
            .Select(h => Pick(h, CourtFields))
            .Where(c => !string.IsNullOrWhiteSpace(c))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(c => c, StringComparer.OrdinalIgnoreCase)
            .ToArray();

        _suppressCourtFilter = true;
        cboCourt.Items.Clear();
        cboCourt.Items.Add("All Courts");
        cboCourt.Items.AddRange(courts);
        // Setting SelectedIndex fires SelectedIndexChanged. The suppress flag stops that from
        // calling ApplyView, which PopulateGrid calls itself afterwards.
        cboCourt.SelectedIndex = 0;
        cboCourt.Enabled = courts.Length != 0;
        _suppressCourtFilter = false;
    }

    /// <summary>
    /// The row count in the status comes from the grid just redrawn by ApplyView, so it reflects
    /// the filter.
    /// </summary>
    private void CboCourt_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (_suppressCourtFilter) return;

        ApplyView();
        string court = cboCourt.SelectedItem as string ?? "All Courts";
        lblStatus.Text = court == "All Courts"
            ? string.Format("Showing all {0:N0} result(s).", grid.Rows.Count)
            : string.Format("Showing {0:N0} result(s) for {1}.", grid.Rows.Count, court);
    }

    /// <summary>
    /// Each row keeps its hit in Tag, so Grid_SelectionChanged can map a row back to the hit. The
    /// viewer is reset to its prompt, then row 0 is selected, which loads that judgement. An empty
    /// list leaves the prompt showing.
    /// </summary>
    private void RenderRows(IReadOnlyList<SearchHit> hits)
    {
        grid.SuspendLayout();
        grid.Rows.Clear();

        foreach (SearchHit hit in hits)
        {
            var values = new object[GridColumns.Length];
            for (int i = 0; i < GridColumns.Length; i++)
                values[i] = CellValue(hit, GridColumns[i].Fields);

            int rowIndex = grid.Rows.Add(values);
            grid.Rows[rowIndex].Tag = hit;
        }

        grid.ClearSelection();
        grid.ResumeLayout();
        ShowDocument(null);

        if (grid.Rows.Count > 0)
        {
            grid.Rows[0].Selected = true;
            grid.CurrentCell = grid.Rows[0].Cells[0];
        }
    }

    private void Grid_SelectionChanged(object sender, EventArgs e)
    {
        if (grid.SelectedRows.Count == 0) return;
        if (!(grid.SelectedRows[0].Tag is SearchHit hit)) return;
        ShowDocument(hit);
    }

    /// <summary>
    /// Declared async void because event handlers start it. The RTF lookup runs on a thread-pool
    /// thread, and ConfigureAwait(true) resumes on the UI thread. Display falls through stored RTF,
    /// then HTML built from index fields (text control only), then plain text.
    /// </summary>
    private async void ShowDocument(SearchHit hit)
    {
        _currentHit = hit;
        UpdateExportButtons();

        if (hit == null)
        {
            // Advancing the load id makes a load still running stale, so it cannot replace this
            // prompt.
            _documentLoadId++;
            SetViewerPlainText("Select a result below to view the judgement.");
            return;
        }

        try
        {
            // Recording the recent judgement is best-effort: a failure is logged and loading
            // continues.
            _recentJudgments.Record(hit);
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(SearchResultsForm));
        }

        // For example, selecting two rows quickly takes ids 5 and 6. The load with id 5 then
        // finishes, finds 6 current and returns.
        int loadId = ++_documentLoadId;
        SetViewerPlainText("Loading judgement…");

        string rtf = null;
        try
        {
            rtf = await Task.Run(() => FindRtf(hit)).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(SearchResultsForm));
        }

        // A newer selection may have started loading while this one was running.
        if (IsDisposed || loadId != _documentLoadId) return;

        if (!string.IsNullOrEmpty(rtf) && TryApplyRtf(rtf))
        {
            HighlightSearchTerms();
            return;
        }

        if (_textControl != null)
        {
            try
            {
                _textControl.Load(BuildJudgementHtml(hit), StringStreamType.HTMLFormat);
                FinalizeTxDocument();
                HighlightSearchTerms();
                return;
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(SearchResultsForm));
            }
        }

        SetViewerPlainText(BuildPlainText(hit));
        HighlightSearchTerms();
    }

    /// <summary>
    /// Highlighting failures are logged and do not stop the document from showing.
    /// </summary>
    private void HighlightSearchTerms()
    {
        try
        {
            if (_textControl != null)
            {
                HighlightTxTextControl(_highlightTerms);
                return;
            }

            if (_fallbackViewer != null)
                SearchHighlighter.HighlightRichTextBox(_fallbackViewer, _highlightTerms);
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(SearchResultsForm));
        }
    }

    /// <summary>
    /// First clears earlier marking by setting the whole document's background to transparent, or
    /// to white if that throws. Phrases go to HighlightTxPhrase. Single words are searched in each
    /// casing variant, and each match is widened to its whole word, so "contract" also marks
    /// "contracts". Finally the caret moves to the first match recorded.
    /// </summary>
    private void HighlightTxTextControl(IReadOnlyList<string> terms)
    {
        if (_textControl == null) return;

        try
        {
            _textControl.SelectAll();
            _textControl.Selection.TextBackColor = Color.Transparent;
        }
        catch
        {
            try
            {
                _textControl.SelectAll();
                _textControl.Selection.TextBackColor = Color.White;
            }
            catch
            {
            }
        }
        _textControl.Select(0, 0);

        if (terms.Count == 0) return;

        int firstHit = -1;
        foreach (string term in terms)
        {
            if (string.IsNullOrEmpty(term)) continue;

            if (term.IndexOf(' ') >= 0)
            {
                HighlightTxPhrase(term, ref firstHit);
                continue;
            }

            foreach (string variant in CasingVariants(term))
            {
                int start = 0;
                int guard = 0;
                // The guard caps each variant at 2000 matches, so the loop ends even if a search
                // keeps returning the same position.
                while (guard++ < 2000)
                {
                    int found = _textControl.Find(variant, start, FindOptions.NoMessageBox);
                    if (found < 0) break;

                    ExpandTxSelectionToWord(_textControl);
                    try
                    {
                        _textControl.Selection.TextBackColor = SearchHighlighter.Yellow;
                    }
                    catch
                    {
                    }

                    if (firstHit < 0)
                        firstHit = _textControl.Selection.Start;

                    // The next search starts after the widened word. If that would not move past
                    // the found position, it starts one character after it, so each pass makes
                    // progress.
                    int next = _textControl.Selection.Start + Math.Max(1, _textControl.Selection.Length);
                    start = next <= found ? found + 1 : next;
                }
            }
        }

        if (firstHit >= 0)
            _textControl.Select(firstHit, 0);
    }

    /// <summary>
    /// Finds the first word in any casing, then reads each following word after skipping whitespace
    /// and compares it ignoring case. For "breach of contract" found at 100: "breach" ends at 106,
    /// a space brings it to 107, "of" spans 107–109, and "contract" spans 110–118, so 100–118 is
    /// marked. On a mismatch the search resumes one character past the first word's start.
    /// </summary>
    private void HighlightTxPhrase(string phrase, ref int first)
    {
        if (_textControl == null) return;

        string[] words = phrase.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;

        int start = 0;
        int guard = 0;
        while (guard++ < 2000)
        {
            int found = FindTxAnyCase(words[0], start, FindOptions.NoMessageBox);
            if (found < 0) return;

            int end = found + words[0].Length;
            bool matched = true;
            for (int i = 1; i < words.Length; i++)
            {
                end = SkipTxWhitespace(end);
                _textControl.Select(end, words[i].Length);
                string actual = _textControl.Selection.Text ?? string.Empty;
                if (!string.Equals(actual, words[i], StringComparison.OrdinalIgnoreCase))
                {
                    matched = false;
                    break;
                }
                end += words[i].Length;
            }

            if (matched)
            {
                _textControl.Select(found, Math.Max(1, end - found));
                try
                {
                    _textControl.Selection.TextBackColor = SearchHighlighter.Yellow;
                }
                catch
                {
                }

                if (first < 0)
                    first = found;
                start = end;
            }
            else
            {
                start = found + 1;
            }
        }
    }

    /// <summary>
    /// Tries each casing variant from start and returns the earliest position found, or -1 when no
    /// variant matches.
    /// </summary>
    private int FindTxAnyCase(string word, int start, FindOptions options)
    {
        if (_textControl == null) return -1;

        int best = -1;
        foreach (string variant in CasingVariants(word))
        {
            int found = _textControl.Find(variant, start, options);
            if (found >= 0 && (best < 0 || found < best))
                best = found;
        }
        return best;
    }

    /// <summary>
    /// Reads one character at a time and stops at the first non-whitespace character, counting a
    /// no-break space as whitespace. At most 200 characters are skipped.
    /// </summary>
    private int SkipTxWhitespace(int pos)
    {
        if (_textControl == null) return pos;

        int guard = 0;
        while (guard++ < 200)
        {
            _textControl.Select(pos, 1);
            string text = _textControl.Selection.Text;
            if (string.IsNullOrEmpty(text)) break;

            char ch = text[0];
            if (!char.IsWhiteSpace(ch) && ch != '\u00A0') break;

            pos++;
        }
        return pos;
    }

    /// <summary>
    /// Grows the selection one character at a time to the left and right while the neighbour is a
    /// letter, digit or apostrophe. For example, a match "act" inside "contract's" grows to the
    /// full "contract's". An empty read at the document edge stops the growth.
    /// </summary>
    private static void ExpandTxSelectionToWord(TextControl tc)
    {
        int start = tc.Selection.Start;
        int length = Math.Max(0, tc.Selection.Length);

        while (start > 0)
        {
            tc.Select(start - 1, 1);
            string text = tc.Selection.Text;
            if (string.IsNullOrEmpty(text) || !IsWordChar(text[0])) break;
            start--;
            length++;
        }

        while (true)
        {
            tc.Select(start + length, 1);
            string text = tc.Selection.Text;
            if (string.IsNullOrEmpty(text) || !IsWordChar(text[0])) break;
            length++;
        }

        tc.Select(start, length);
    }

    private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '\'';

    /// <summary>
    /// Yields the term as given, then its lower, upper and title case forms, each only when it
    /// differs from those already yielded. "Lease" gives "Lease", "lease" and "LEASE"; its title
    /// case equals the term, so it is skipped.
    /// </summary>
    private static IEnumerable<string> CasingVariants(string term)
    {
        yield return term;

        string lower = term.ToLowerInvariant();
        if (!string.Equals(lower, term, StringComparison.Ordinal))
            yield return lower;

        string upper = term.ToUpperInvariant();
        if (!string.Equals(upper, term, StringComparison.Ordinal))
            yield return upper;

        if (term.Length > 1)
        {
            string title = char.ToUpperInvariant(term[0]) + term.Substring(1).ToLowerInvariant();
            if (!string.Equals(title, term, StringComparison.Ordinal)
                && !string.Equals(title, lower, StringComparison.Ordinal)
                && !string.Equals(title, upper, StringComparison.Ordinal))
                yield return title;
        }
    }

    /// <summary>
    /// Loads the RTF into whichever viewer is mounted. A load failure is logged and returns false,
    /// so ShowDocument can fall back.
    /// </summary>
    private bool TryApplyRtf(string rtf)
    {
        try
        {
            if (_textControl != null)
            {
                _textControl.Load(rtf, StringStreamType.RichTextFormat);
                FinalizeTxDocument();
                return true;
            }

            if (_fallbackViewer != null)
            {
                _fallbackViewer.Rtf = rtf;
                return true;
            }
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(SearchResultsForm));
        }
        return false;
    }

    /// <summary>
    /// Runs on a worker thread, so it reads only the hit and the store, never controls. It first
    /// asks the store by the first non-blank id field. It then accepts a raw text field only when
    /// that field starts with "{\rtf" after leading whitespace.
    /// </summary>
    private string FindRtf(SearchHit hit)
    {
        string judgementId = Pick(hit, JudgementIdFields);
        if (!string.IsNullOrWhiteSpace(judgementId))
        {
            string stored = _rtfStore.GetRtf(judgementId);
            if (!string.IsNullOrEmpty(stored)) return stored;
        }

        foreach (string field in new[] { "tbljudgement.judgement_desc_raw", "tbljudgementtext.JudgementText_raw" })
        {
            string value = hit.Get(field);
            if (!string.IsNullOrEmpty(value) && value.TrimStart().StartsWith("{\\rtf", StringComparison.OrdinalIgnoreCase))
                return value;
        }
        return null;
    }

    /// <summary>
    /// PDF and print need the text control, so both stay disabled with the RichTextBox viewer or
    /// when no hit is shown.
    /// </summary>
    private void UpdateExportButtons()
    {
        bool canExport = _textControl != null && _currentHit != null;
        btnPdf.Enabled = canExport;
        btnPrint.Enabled = canExport;
        UpdateBookmarkButton();
    }

    /// <summary>
    /// Shows in the button's text and colour whether the current hit is bookmarked. The button is
    /// disabled when no hit is shown.
    /// </summary>
    private void UpdateBookmarkButton()
    {
        bool hasHit = _currentHit != null;
        btnBookmark.Enabled = hasHit;

        bool isBookmarked = hasHit && _bookmarks.IsBookmarked(_currentHit);
        btnBookmark.Text = isBookmarked ? "🔖  Bookmarked" : "🔖  Bookmark";
        btnBookmark.BackColor = isBookmarked ? AppConstants.AccentAmber : AppConstants.SidebarSelected;
    }

    private void BtnBookmark_Click(object sender, EventArgs e)
    {
        if (_currentHit == null) return;
        try
        {
            // Returns true when the toggle added a bookmark and false when it removed one.
            bool added = _bookmarks.Toggle(_currentHit);
            UpdateBookmarkButton();
            lblStatus.Text = added ? "Added to bookmarks." : "Removed from bookmarks.";
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(SearchResultsForm));
        }
    }

    private void BtnFullscreen_Click(object sender, EventArgs e) => ToggleFullscreen(!_isFullscreen);

    /// <summary>
    /// Hides the search row, status bar and grid and gives the editor row all the height. Returns
    /// early when already in the requested state. Window border and state change only for a
    /// top-level form; when the form is embedded, only the inner layout changes.
    /// </summary>
    private void ToggleFullscreen(bool enable)
    {
        if (enable == _isFullscreen) return;
        _isFullscreen = enable;

        SuspendLayout();
        if (enable)
        {
            searchPanel.Visible = false;
            statusBar.Visible = false;
            grid.Visible = false;
            splitLayout.RowStyles[0] = new RowStyle(SizeType.Percent, 100f);
            splitLayout.RowStyles[1] = new RowStyle(SizeType.Percent, 0f);
            btnFullscreen.Text = "🗗  Exit Fullscreen";

            if (TopLevel)
            {
                _savedBorderStyle = FormBorderStyle;
                _savedWindowState = WindowState;
                FormBorderStyle = FormBorderStyle.None;
                // Passing through Normal first forces a fresh maximize when the window was already
                // maximized, so the borderless size takes effect.
                WindowState = FormWindowState.Normal;
                WindowState = FormWindowState.Maximized;
            }
        }
        else
        {
            searchPanel.Visible = true;
            statusBar.Visible = true;
            grid.Visible = true;
            splitLayout.RowStyles[0] = new RowStyle(SizeType.Percent, 75f);
            splitLayout.RowStyles[1] = new RowStyle(SizeType.Percent, 25f);
            btnFullscreen.Text = "⛶  Fullscreen";

            if (TopLevel)
            {
                FormBorderStyle = _savedBorderStyle;
                WindowState = _savedWindowState;
            }
        }
        ResumeLayout(true);
    }

    /// <summary>
    /// Esc is handled only while in fullscreen; otherwise it passes through. F11 toggles in either
    /// state. Returning true marks the key as handled.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        if (keyData == Keys.Escape && _isFullscreen)
        {
            ToggleFullscreen(false);
            return true;
        }

        if (keyData == Keys.F11)
        {
            ToggleFullscreen(!_isFullscreen);
            return true;
        }

        return base.ProcessCmdKey(ref msg, keyData);
    }

    /// <summary>
    /// Saves the text control's current content as a PDF to a path the user picks. It then offers
    /// to open the file with the shell's default handler.
    /// </summary>
    private void BtnPdf_Click(object sender, EventArgs e)
    {
        if (_textControl == null || _currentHit == null) return;
        try
        {
            using (var dialog = new SaveFileDialog
            {
                Title = "Export Judgement to PDF",
                Filter = "PDF Document (*.pdf)|*.pdf",
                DefaultExt = "pdf",
                AddExtension = true,
                FileName = SuggestedFileName() + ".pdf"
            })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;

                _textControl.Save(dialog.FileName, StreamType.AdobePDF);
                lblStatus.Text = "PDF saved: " + dialog.FileName;

                if (MessageBox.Show("PDF exported successfully. Open it now?", "Export PDF",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                {
                    Process.Start(new ProcessStartInfo(dialog.FileName) { UseShellExecute = true });
                }
            }
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(SearchResultsForm));
            MessageBox.Show("Unable to export the judgement to PDF.", "Export PDF", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Prints the text control's content through the printer and settings chosen in the dialog.
    /// Errors are logged and reported with a message box.
    /// </summary>
    private void BtnPrint_Click(object sender, EventArgs e)
    {
        if (_textControl == null || _currentHit == null) return;
        try
        {
            using (var printDocument = new PrintDocument { DocumentName = SuggestedFileName() })
            using (var dialog = new PrintDialog { Document = printDocument, UseEXDialog = true })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;

                _textControl.Print(printDocument);
                lblStatus.Text = "Judgement sent to the printer.";
            }
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(SearchResultsForm));
            MessageBox.Show("Unable to print the judgement.", "Print", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Uses the case number, or "Judgement" when there is none, and replaces each character not
    /// allowed in file names with "_". For example, "WP/45" becomes "WP_45".
    /// </summary>
    private string SuggestedFileName()
    {
        string caseNumber = _currentHit == null
            ? string.Empty
            : Pick(_currentHit, new[] { "tblcase.case_number_raw", "tblcase.case_number" });
        string name = string.IsNullOrWhiteSpace(caseNumber) ? "Judgement" : caseNumber;

        foreach (char invalid in Path.GetInvalidFileNameChars())
            name = name.Replace(invalid, '_');

        return name;
    }

    /// <summary>
    /// Writes to whichever viewer is mounted; a failure in the text control is only logged.
    /// </summary>
    private void SetViewerPlainText(string text)
    {
        if (_fallbackViewer != null)
        {
            _fallbackViewer.Text = text;
        }
        else if (_textControl != null)
        {
            try
            {
                _textControl.Text = text;
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(SearchResultsForm));
            }
        }
    }

    /// <summary>
    /// Builds an HTML page from the hit's stored fields for when no RTF exists. It contains a title
    /// from the parties or topic, a line of case number, court and date joined with " · " (blanks
    /// dropped), a head-note box, then the judgement text. SearchHighlighter wraps the search terms
    /// in each part.
    /// </summary>
    private string BuildJudgementHtml(SearchHit hit)
    {
        string title = BuildParties(hit);
        if (string.IsNullOrWhiteSpace(title))
            title = Pick(hit, new[] { "tblcase.case_topic_raw", "tblcase.case_topic" });

        IEnumerable<string> meta = new[]
        {
            Pick(hit, new[] { "tblcase.case_number_raw", "tblcase.case_number" }),
            Pick(hit, new[] { "tblcase.court_raw", "tblcase.court" }),
            FormatDate(Pick(hit, new[] { "tblcase.case_date_raw", "tblcase.case_date" }))
        }.Where(v => !string.IsNullOrWhiteSpace(v));

        // Stored maps each searched field to its "_raw" twin. So when the judgement text is blank,
        // the body falls back to the head note, long note or topic.
        string headNote = Pick(hit, Stored(HeadNoteFields));
        string judgementText = Pick(hit, Stored(JudgementTextFields));

        var html = new StringBuilder();
        html.Append("<html><body style=\"font-family:'Segoe UI',Arial;font-size:11pt;color:#1f2937;line-height:1.5;\">");
        html.Append("<h2 style=\"color:#142138;margin:0 0 4px 0;\">" + SearchHighlighter.WrapHtml(title, _highlightTerms) + "</h2>");
        html.Append("<p style=\"color:#6b7280;margin:0 0 14px 0;font-size:10pt;\">" + SearchHighlighter.WrapHtml(string.Join("  ·  ", meta), _highlightTerms) + "</p>");

        if (!string.IsNullOrWhiteSpace(headNote))
        {
            html.Append("<div style=\"background:#f3f4f6;border-left:4px solid #2563eb;padding:8px 12px;margin:0 0 16px 0;\">");
            html.Append("<b style=\"color:#142138;\">Head Note</b><br/>");
            html.Append(ToParagraphs(headNote));
            html.Append("</div>");
        }

        if (!string.IsNullOrWhiteSpace(judgementText))
        {
            html.Append("<h3 style=\"color:#142138;margin:0 0 6px 0;\">Judgement</h3>");
            html.Append("<div style=\"text-align:justify;\">" + ToParagraphs(judgementText) + "</div>");
        }
        else
        {
            html.Append("<p style=\"color:#9ca3af;\">No judgement text available for this record.</p>");
        }

        html.Append("</body></html>");
        return html.ToString();
    }

    /// <summary>
    /// Splits on ". " and groups every four sentences into one paragraph, putting back the full
    /// stop the split removed. For example, "A. B. C. D. E." gives "A. B. C. D." and "E.".
    /// </summary>
    private string ToParagraphs(string text)
    {
        string wrapped = SearchHighlighter.WrapHtml(text.Trim(), _highlightTerms);
        string[] sentences = wrapped.Split(new[] { ". " }, StringSplitOptions.RemoveEmptyEntries);

        var output = new StringBuilder();
        var paragraph = new StringBuilder();
        int count = 0;

        foreach (string sentence in sentences)
        {
            // The last sentence may keep its own full stop, and then gets no second one.
            paragraph.Append(sentence).Append(sentence.EndsWith(".") ? " " : ". ");
            if (++count >= 4)
            {
                output.Append("<p style=\"margin:0 0 10px 0;\">").Append(paragraph.ToString().Trim()).Append("</p>");
                paragraph.Clear();
                count = 0;
            }
        }

        if (paragraph.Length > 0)
            output.Append("<p style=\"margin:0 0 10px 0;\">").Append(paragraph.ToString().Trim()).Append("</p>");

        return output.ToString();
    }

    /// <summary>
    /// Plain-text fallback: the parties are underlined with as many "=" as their length, capped at
    /// 80, followed by the head note and judgement sections, each only when non-blank.
    /// </summary>
    private string BuildPlainText(SearchHit hit)
    {
        var text = new StringBuilder();

        string parties = BuildParties(hit);
        if (!string.IsNullOrWhiteSpace(parties))
        {
            text.AppendLine(parties);
            text.AppendLine(new string('=', Math.Min(parties.Length, 80)));
            text.AppendLine();
        }

        string headNote = Pick(hit, Stored(HeadNoteFields));
        if (!string.IsNullOrWhiteSpace(headNote))
        {
            text.AppendLine("HEAD NOTE");
            text.AppendLine(headNote);
            text.AppendLine();
        }

        string judgementText = Pick(hit, Stored(JudgementTextFields));
        if (!string.IsNullOrWhiteSpace(judgementText))
        {
            text.AppendLine("JUDGEMENT");
            text.AppendLine(judgementText);
        }

        return text.Length == 0 ? "No judgement text available for this record." : text.ToString();
    }

    /// <summary>
    /// The parties sentinel gets the combined names. Any column whose fields mention case_date is
    /// shown through FormatDate.
    /// </summary>
    private static string CellValue(SearchHit hit, string[] fields)
    {
        if (fields.Length == 1 && fields[0] == PartiesField)
            return BuildParties(hit);

        string value = Pick(hit, fields);
        return fields.Any(f => f.IndexOf("case_date", StringComparison.OrdinalIgnoreCase) >= 0)
            ? FormatDate(value)
            : value;
    }

    /// <summary>
    /// Parses with the current culture and reformats as day, short month and year. Text that does
    /// not parse is returned unchanged.
    /// </summary>
    private static string FormatDate(string value)
    {
        return DateTime.TryParse(value, out DateTime date) ? date.ToString("dd MMM yyyy") : value;
    }

    /// <summary>
    /// Unparsable or missing dates become DateTime.MinValue, so they sort as the oldest.
    /// </summary>
    private static DateTime CaseDateOf(SearchHit hit)
    {
        string value = Pick(hit, new[] { "tblcase.case_date_raw", "tblcase.case_date" });
        return DateTime.TryParse(value, out DateTime date) ? date : DateTime.MinValue;
    }

    /// <summary>
    /// Joins applicant and respondent with " vs. ", or returns whichever one exists, or an empty
    /// string. Pick has already trimmed both, so the length checks see trimmed text.
    /// </summary>
    private static string BuildParties(SearchHit hit)
    {
        string applicant = Pick(hit, ApplicantFields);
        string respondent = Pick(hit, RespondentFields);

        if (applicant.Length == 0 && respondent.Length == 0) return string.Empty;
        if (respondent.Length == 0) return applicant;
        if (applicant.Length == 0) return respondent;
        return applicant + " vs. " + respondent;
    }

    /// <summary>
    /// Returns the first candidate field with a non-blank value, trimmed. The literal
    /// "System.Byte[]", which is what a byte array's ToString gives, is skipped as if blank.
    /// Returns an empty string, never null, when nothing qualifies.
    /// </summary>
    private static string Pick(SearchHit hit, IEnumerable<string> candidates)
    {
        foreach (string field in candidates)
        {
            string value = hit.Get(field);
            if (!string.IsNullOrWhiteSpace(value) && value != "System.Byte[]")
                return value.Trim();
        }
        return string.Empty;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the control tree in code: a search row docked top, a status bar docked bottom, and a
    /// two-row table with the viewer in 75% of the height and the grid in 25%. Adding the fill
    /// table before the docked bars lets the bars take their edges and the table the space left
    /// over.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        SuspendLayout();

        searchPanel = new Panel
        {
            Dock = DockStyle.Top,
            Height = 88,
            BackColor = AppConstants.SidebarDark,
            Padding = new Padding(16, 12, 16, 12)
        };

        searchBox = new Panel
        {
            Location = new Point(16, 12),
            Size = new Size(640, 36),
            BackColor = AppConstants.White,
            BorderStyle = BorderStyle.FixedSingle,
            Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
        };

        lblSearchIcon = new Label
        {
            Text = "🔍",
            Dock = DockStyle.Left,
            Width = 36,
            Font = new Font("Segoe UI Emoji", 11f),
            ForeColor = AppConstants.TextMuted,
            TextAlign = ContentAlignment.MiddleCenter,
            BackColor = AppConstants.White
        };

        txtQuery = new TextBox
        {
            Dock = DockStyle.Fill,
            BorderStyle = BorderStyle.None,
            Font = new Font("Segoe UI", 11.5f),
            BackColor = AppConstants.White
        };
        WinFormsCompat.SetPlaceholder(txtQuery, "Type any word or phrase and press Enter…", true);
        txtQuery.KeyDown += TxtQuery_KeyDown;

        var queryHost = new Panel
        {
            Dock = DockStyle.Fill,
            Padding = new Padding(0, 7, 8, 0),
            BackColor = AppConstants.White
        };
        queryHost.Controls.Add(txtQuery);
        searchBox.Controls.Add(queryHost);
        searchBox.Controls.Add(lblSearchIcon);

        btnSearch = new Button
        {
            Text = "Search",
            Size = new Size(110, 36),
            Anchor = AnchorStyles.Top | AnchorStyles.Right,
            FlatStyle = FlatStyle.Flat,
            BackColor = AppConstants.SidebarSelected,
            ForeColor = AppConstants.White,
            Font = new Font("Segoe UI", 10f, FontStyle.Bold),
            Cursor = Cursors.Hand
        };
        btnSearch.FlatAppearance.BorderSize = 0;
        btnSearch.Click += BtnSearch_Click;

        lblCount = new Label
        {
            Text = "",
            AutoSize = true,
            Anchor = AnchorStyles.Top | AnchorStyles.Right,
            Font = new Font("Segoe UI", 8.5f),
            ForeColor = AppConstants.SidebarText
        };

        lblScope = new Label
        {
            Text = "Search in:",
            AutoSize = true,
            Location = new Point(18, 58),
            Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
            ForeColor = AppConstants.SidebarText,
            BackColor = AppConstants.SidebarDark
        };

        rbJudgement = new RadioButton
        {
            Text = "Judgement",
            AutoSize = true,
            Checked = true,
            Location = new Point(92, 56),
            Font = new Font("Segoe UI", 9.5f),
            ForeColor = AppConstants.White,
            BackColor = AppConstants.SidebarDark,
            Cursor = Cursors.Hand
        };

        rbHeadnote = new RadioButton
        {
            Text = "Headnote",
            AutoSize = true,
            Location = new Point(196, 56),
            Font = new Font("Segoe UI", 9.5f),
            ForeColor = AppConstants.White,
            BackColor = AppConstants.SidebarDark,
            Cursor = Cursors.Hand
        };
        rbJudgement.CheckedChanged += Scope_CheckedChanged;
        rbHeadnote.CheckedChanged += Scope_CheckedChanged;

        lblCourt = new Label
        {
            Text = "Court:",
            AutoSize = true,
            Location = new Point(300, 58),
            Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
            ForeColor = AppConstants.SidebarText,
            BackColor = AppConstants.SidebarDark
        };

        cboCourt = new ComboBox
        {
            Location = new Point(348, 54),
            Size = new Size(240, 26),
            DropDownStyle = ComboBoxStyle.DropDownList,
            FlatStyle = FlatStyle.Flat,
            Font = new Font("Segoe UI", 9.5f),
            Enabled = false
        };
        cboCourt.SelectedIndexChanged += CboCourt_SelectedIndexChanged;

        searchPanel.Controls.Add(searchBox);
        searchPanel.Controls.Add(btnSearch);
        searchPanel.Controls.Add(lblCount);
        searchPanel.Controls.Add(lblScope);
        searchPanel.Controls.Add(rbJudgement);
        searchPanel.Controls.Add(rbHeadnote);
        searchPanel.Controls.Add(lblCourt);
        searchPanel.Controls.Add(cboCourt);
        searchPanel.Resize += (s, e) => LayoutSearchRow();

        splitLayout = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 1,
            RowCount = 2,
            BackColor = AppConstants.ContentBg
        };
        splitLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        splitLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 75f));
        splitLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 25f));

        var editorContainer = new Panel
        {
            Dock = DockStyle.Fill,
            BackColor = AppConstants.White,
            Margin = new Padding(8, 8, 8, 4),
            Padding = new Padding(1)
        };
        editorContainer.Paint += (s, e) =>
        {
            using (var pen = new Pen(AppConstants.CardBorder))
                e.Graphics.DrawRectangle(pen, 0, 0, editorContainer.Width - 1, editorContainer.Height - 1);
        };

        editorHeader = new Panel
        {
            Dock = DockStyle.Top,
            Height = 36,
            BackColor = Color.FromArgb(247, 249, 252)
        };

        lblEditorTitle = new Label
        {
            Text = string.Empty,
            Dock = DockStyle.Fill,
            BackColor = Color.FromArgb(247, 249, 252),
            Font = new Font("Segoe UI", 10f, FontStyle.Bold),
            ForeColor = AppConstants.TextDark,
            TextAlign = ContentAlignment.MiddleLeft,
            Padding = new Padding(10, 0, 0, 0)
        };

        var headerButtons = new FlowLayoutPanel
        {
            Dock = DockStyle.Right,
            FlowDirection = FlowDirection.RightToLeft,
            WrapContents = false,
            AutoSize = true,
            BackColor = Color.FromArgb(247, 249, 252),
            Padding = new Padding(0, 4, 8, 4)
        };

        btnPrint = CreateHeaderButton("🖨  Print");
        btnPrint.Click += BtnPrint_Click;

        btnPdf = CreateHeaderButton("📄  PDF");
        btnPdf.Click += BtnPdf_Click;

        btnBookmark = CreateHeaderButton("🔖  Bookmark");
        btnBookmark.Width = 128;
        btnBookmark.Click += BtnBookmark_Click;

        btnFullscreen = CreateHeaderButton("⛶  Fullscreen");
        btnFullscreen.Width = 116;
        btnFullscreen.Enabled = true;
        btnFullscreen.BackColor = AppConstants.AccentTeal;
        btnFullscreen.Click += BtnFullscreen_Click;

        headerButtons.Controls.Add(btnPrint);
        headerButtons.Controls.Add(btnPdf);
        headerButtons.Controls.Add(btnBookmark);
        headerButtons.Controls.Add(btnFullscreen);
        editorHeader.Controls.Add(lblEditorTitle);
        editorHeader.Controls.Add(headerButtons);

        editorHost = new Panel
        {
            Dock = DockStyle.Fill,
            BackColor = AppConstants.White
        };
        editorContainer.Controls.Add(editorHost);
        editorContainer.Controls.Add(editorHeader);

        grid = new DataGridView
        {
            Dock = DockStyle.Fill,
            Margin = new Padding(8, 4, 8, 8),
            BackgroundColor = AppConstants.ContentBg,
            BorderStyle = BorderStyle.None,
            ReadOnly = true,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            AllowUserToResizeRows = false,
            RowHeadersVisible = false,
            MultiSelect = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None,
            ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing,
            ColumnHeadersHeight = 34,
            EnableHeadersVisualStyles = false,
            GridColor = AppConstants.CardBorder,
            Font = new Font("Segoe UI", 9f)
        };
        grid.ColumnHeadersDefaultCellStyle.BackColor = AppConstants.SidebarDark;
        grid.ColumnHeadersDefaultCellStyle.ForeColor = AppConstants.White;
        grid.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
        grid.ColumnHeadersDefaultCellStyle.Padding = new Padding(6, 0, 4, 0);
        grid.DefaultCellStyle.BackColor = AppConstants.White;
        grid.DefaultCellStyle.SelectionBackColor = AppConstants.SidebarSelected;
        grid.DefaultCellStyle.SelectionForeColor = AppConstants.White;
        grid.DefaultCellStyle.Padding = new Padding(6, 2, 4, 2);
        grid.AlternatingRowsDefaultCellStyle.BackColor = Color.FromArgb(247, 249, 252);
        grid.RowTemplate.Height = 28;
        grid.SelectionChanged += Grid_SelectionChanged;

        splitLayout.Controls.Add(editorContainer, 0, 0);
        splitLayout.Controls.Add(grid, 0, 1);

        statusBar = new Panel
        {
            Dock = DockStyle.Bottom,
            Height = 26,
            BackColor = AppConstants.SidebarDark
        };

        lblStatus = new Label
        {
            Dock = DockStyle.Fill,
            Text = "Ready.",
            ForeColor = AppConstants.SidebarText,
            Font = new Font("Segoe UI", 8.5f),
            TextAlign = ContentAlignment.MiddleLeft,
            Padding = new Padding(12, 0, 0, 0)
        };
        statusBar.Controls.Add(lblStatus);

        Controls.Add(splitLayout);
        Controls.Add(statusBar);
        Controls.Add(searchPanel);

        AutoScaleMode = AutoScaleMode.Font;
        BackColor = AppConstants.ContentBg;
        Text = "Search Results  -  TALROMEX";
        StartPosition = FormStartPosition.CenterParent;
        MinimumSize = new Size(960, 620);
        Size = new Size(1240, 800);
        Load += SearchResultsForm_Load;

        ResumeLayout(true);
    }

    /// <summary>
    /// Right-aligns the Search button 16 px from the panel edge and stretches the search box to end
    /// 12 px before it. For a panel 1200 wide, the 110-px button sits at x=1074 and the box becomes
    /// 1046 wide.
    /// </summary>
    private void LayoutSearchRow()
    {
        btnSearch.Location = new Point(searchPanel.Width - btnSearch.Width - 16, 12);
        searchBox.Width = btnSearch.Left - 16 - 12;
        lblCount.Location = new Point(searchPanel.Width - lblCount.Width - 16, 60);
    }

    /// <summary>
    /// Buttons start disabled. UpdateExportButtons and UpdateBookmarkButton enable the export and
    /// bookmark buttons once a hit is shown, and the caller enables the fullscreen button itself.
    /// </summary>
    private static Button CreateHeaderButton(string text)
    {
        var button = new Button
        {
            Text = text,
            AutoSize = false,
            Size = new Size(96, 28),
            Margin = new Padding(6, 0, 0, 0),
            FlatStyle = FlatStyle.Flat,
            BackColor = AppConstants.SidebarSelected,
            ForeColor = AppConstants.White,
            Font = new Font("Segoe UI", 9f, FontStyle.Bold),
            Cursor = Cursors.Hand,
            Enabled = false
        };
        button.FlatAppearance.BorderSize = 0;
        return button;
    }

    /// <summary>
    /// FindRtf tries these in order to get the id for the stored-RTF lookup.
    /// </summary>
    private static readonly string[] JudgementIdFields =
    {
        "tbljudgement.judgement_id_raw",
        "tbljudgement.judgement_id",
        "tbljudgementtext.JudgementID_raw",
        "tbljudgementtext.JudgementID",
        "tblcase.judgement_id_raw",
        "tblcase.judgement_id"
    };

    /// <summary>
    /// Each Pick list tries the raw field before the plain one.
    /// </summary>
    private static readonly string[] ApplicantFields = { "tblcase.applicant_name_raw", "tblcase.applicant_name" };

    private static readonly string[] RespondentFields = { "tblcase.respondent_name_raw", "tblcase.respondent_name" };

    /// <summary>
    /// The fields searched in the "Judgement" scope. The viewer shows the first non-blank of their
    /// stored values in this order.
    /// </summary>
    private static readonly string[] JudgementTextFields =
    {
        "tbljudgementtext.JudgementText",
        "tbljudgement.judgement_desc",
        "tbljudgementtext.HeadNote",
        "tblcase.LongNote",
        "tblcase.case_topic"
    };

    /// <summary>
    /// The "Headnote" scope searches this field alone.
    /// </summary>
    private static readonly string[] HeadNoteFields = { "tbljudgementtext.HeadNote" };

    /// <summary>
    /// Searched fields store nothing; the index keeps each value in the field's "_raw" twin.
    /// </summary>
    private static IEnumerable<string> Stored(IEnumerable<string> fields) => fields.Select(f => f + "_raw");

    private static readonly string[] CourtFields = { "tblcase.court_raw", "tblcase.court" };

    /// <summary>
    /// SortHits relies on this order: index 0 is parties, 1 is court and 2 is date. FillWeight uses
    /// Weight, and a Fields entry containing "case_date" makes the column show formatted dates.
    /// </summary>
    private static readonly (string Header, int Weight, string[] Fields)[] GridColumns =
    {
        ("Applicant vs Respondent", 340, new[] { PartiesField }),
        ("Court", 180, CourtFields),
        ("Case Date", 120, new[] { "tblcase.case_date_raw", "tblcase.case_date" })
    };
}
