/*
 * Lets the user type a free-text query against a Lucene index and passes it on together with a
 * scope choice. It offers debounced prefix suggestions in a dropdown or, failing those, one
 * spelling-correction link. Each edit restarts a timer whose tick runs the lookups off the UI
 * thread. The tick drops its results if a newer request id or a text change appeared meanwhile.
 * OpenResults is the one exit path: it cancels pending suggestion work and rejects empty or
 * stop-word-only input. It then raises ResultsRequested or opens a SearchResultsForm taken from
 * the service provider.
 */
using System.Collections.Generic;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Talromex.Services;
using Talromex.Utilities;

namespace Talromex.Forms
{
    public class FreeTextSearchForm : BaseForm
    {
        /// <summary>
        /// Used only in the fallback path of OpenResults, to resolve a SearchResultsForm when
        /// nothing subscribes to ResultsRequested.
        /// </summary>
        private readonly IServiceProvider _services;
        private readonly ILuceneSearchService _searchService;
        private readonly IExceptionLogger _logger;

        /// <summary>
        /// When subscribed, the search term and the selected scope are handed to the subscriber.
        /// When unassigned, this form opens its own results window instead.
        /// </summary>
        public event Action<string, bool> ResultsRequested;

        // Stored when an auto-suggestion is offered; nothing re-queries until the user clicks the link.
        private string _pendingSuggestion;

        // Monotonically increasing id for debounced suggestion lookups.
        private int _suggestRequestId;

        public FreeTextSearchForm(IServiceProvider services, ILuceneSearchService searchService, IExceptionLogger logger)
        {
            _services = services;
            _searchService = searchService;
            _logger = logger;
            InitializeComponent();
        }

        /// <summary>
        /// With no index, both the query box and the button are disabled, so no suggestion or
        /// search call reaches the service.
        /// </summary>
        private void FreeTextSearchForm_Load(object sender, EventArgs e)
        {
            LayoutCenter();
            if (!_searchService.IndexExists)
            {
                lblStatus.Text = "Index not found at: " + AppConstants.LuceneIndexPath;
                btnSearch.Enabled = false;
                txtQuery.Enabled = false;
            }
            else
            {
                lblStatus.Text = "Ready. Enter a search term to begin.";
                txtQuery.Focus();
            }
        }

        private void TxtQuery_KeyDown(object sender, KeyEventArgs e)
        {
            // While the suggestion dropdown is open, arrows move its selection, Esc closes it,
            // and Enter/Tab take the selected entry (Enter also runs the search).
            if (lstSuggestions.Visible && lstSuggestions.Items.Count > 0)
            {
                if (e.KeyCode == Keys.Down)
                {
                    // Marking the key as handled and suppressed keeps the TextBox from also acting
                    // on it while the list selection moves.
                    e.Handled = e.SuppressKeyPress = true;
                    // Clamps at the last entry; with three items and index 2, Min(2, 3) leaves the
                    // selection on the last item.
                    lstSuggestions.SelectedIndex = Math.Min(lstSuggestions.Items.Count - 1, lstSuggestions.SelectedIndex + 1);
                    return;
                }
                if (e.KeyCode == Keys.Up)
                {
                    e.Handled = e.SuppressKeyPress = true;
                    lstSuggestions.SelectedIndex = Math.Max(0, lstSuggestions.SelectedIndex - 1);
                    return;
                }
                if (e.KeyCode == Keys.Escape)
                {
                    e.Handled = e.SuppressKeyPress = true;
                    HideSuggestionBox();
                    return;
                }
                // Tab only gets here because the PreviewKeyDown handler marks it as an input key
                // under the same condition.
                if ((e.KeyCode == Keys.Return || e.KeyCode == Keys.Tab) && lstSuggestions.SelectedIndex >= 0)
                {
                    e.Handled = e.SuppressKeyPress = true;
                    ApplySelectedSuggestion(runSearch: e.KeyCode == Keys.Return);
                    return;
                }
            }

            // Without an open dropdown, Enter always submits; suppressing the key press keeps it
            // from reaching the TextBox.
            if (e.KeyCode == Keys.Return)
            {
                e.SuppressKeyPress = true;
                OpenResults();
            }
        }
        private void BtnSearch_Click(object sender, EventArgs e) => OpenResults();

        /// <summary>
        /// Each edit hides any suggestion and restarts the 450 ms debounce, so lookups run only
        /// after typing pauses. Code that assigns txtQuery.Text, as the suggestion handlers do,
        /// also lands here.
        /// </summary>
        private void TxtQuery_TextChanged(object sender, EventArgs e)
        {
            suggestTimer.Stop();
            HideSuggestion();
            HideSuggestionBox();
            if (_searchService.IndexExists && txtQuery.Text.Trim().Length >= 2)
                suggestTimer.Start();
        }

        private async void SuggestTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes each tick one-shot; the timer runs again only when TextChanged
            // restarts it.
            suggestTimer.Stop();
            string term = txtQuery.Text.Trim();
            if (term.Length < 2) return;

            // Each lookup takes a new id. OpenResults also bumps the counter, so a lookup that
            // finishes after a submit fails the staleness check below.
            int requestId = ++_suggestRequestId;
            IReadOnlyList<string> prefixes;
            string correction;
            try
            {
                // Both service calls run on a thread-pool thread; the await resumes on the UI
                // thread, so the controls below are touched there.
                var result = await Task.Run(() =>
                {
                    var suggestions = _searchService.GetPrefixSuggestions(term, 10);
                    // Only worth asking for a spell correction when there's no prefix candidate at all.
                    string spelling = suggestions.Count == 0 ? _searchService.SuggestCorrection(term) : null;
                    return (suggestions, spelling);
                });
                prefixes = result.suggestions;
                correction = result.spelling;
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(FreeTextSearchForm));
                return;
            }

            // Discard stale results: user kept typing, or submitted, while this ran.
            if (requestId != _suggestRequestId || txtQuery.Text.Trim() != term) return;

            // Prefix candidates win. A correction equal to the term ignoring case is not offered,
            // so typing "Contract" with correction "contract" shows nothing.
            if (prefixes.Count > 0)
            {
                ShowSuggestionBox(prefixes, term);
                HideSuggestion();
            }
            else if (!string.IsNullOrWhiteSpace(correction)
                     && !string.Equals(correction, term, StringComparison.OrdinalIgnoreCase))
            {
                HideSuggestionBox();
                ShowSuggestion(correction);
            }
            else
            {
                HideSuggestionBox();
                HideSuggestion();
            }
        }

        /// <summary>
        /// Drops candidates that equal the typed term ignoring case and outer spaces, so a term
        /// whose only candidate is itself shows no box.
        /// </summary>
        private void ShowSuggestionBox(IReadOnlyList<string> suggestions, string currentTerm)
        {
            lstSuggestions.BeginUpdate();
            lstSuggestions.Items.Clear();
            foreach (string s in suggestions)
                if (!string.Equals(s.Trim(), currentTerm, StringComparison.OrdinalIgnoreCase)) lstSuggestions.Items.Add(s);
            lstSuggestions.EndUpdate();

            if (lstSuggestions.Items.Count == 0) { HideSuggestionBox(); return; }

            // Preselecting the first entry lets Enter or Tab take it at once.
            lstSuggestions.SelectedIndex = 0;
            PositionSuggestionBox();
            lstSuggestions.Visible = true;
            // Keeps the list above the sibling controls it overlaps below the search box.
            lstSuggestions.BringToFront();
        }

        private void HideSuggestionBox()
        {
            lstSuggestions.Visible = false;
            // Clearing the items also makes the dropdown branch of TxtQuery_KeyDown fail its Count
            // check.
            lstSuggestions.Items.Clear();
        }

        /// <summary>
        /// Sizes the list to at most eight rows and falls back to 18 px rows if ItemHeight is not
        /// positive. For example, 3 items at 20 px give 3 * 20 + 4 = 64 px.
        /// </summary>
        private void PositionSuggestionBox()
        {
            int itemHeight = lstSuggestions.ItemHeight > 0 ? lstSuggestions.ItemHeight : 18;
            int visibleRows = Math.Min(8, lstSuggestions.Items.Count);
            lstSuggestions.Height = visibleRows * itemHeight + 4;
            lstSuggestions.Width = searchBox.Width;
            lstSuggestions.Location = new Point(searchBox.Left, searchBox.Bottom);
        }

        /// <summary>
        /// A single click only fills the query box; a double click also searches.
        /// </summary>
        private void LstSuggestions_Click(object sender, EventArgs e) => ApplySelectedSuggestion(runSearch: false);
        private void LstSuggestions_DoubleClick(object sender, EventArgs e) => ApplySelectedSuggestion(runSearch: true);

        /// Writes the chosen term back into txtQuery; runs the search only when runSearch is true.
        private void ApplySelectedSuggestion(bool runSearch)
        {
            // The pattern match rejects a missing selection as well as blank entries.
            if (!(lstSuggestions.SelectedItem is string term) || string.IsNullOrWhiteSpace(term)) return;

            // This assignment raises TextChanged, which restarts the suggestion timer; when
            // runSearch is true, OpenResults stops it again.
            txtQuery.Text = term;
            txtQuery.SelectionStart = txtQuery.Text.Length;

            HideSuggestionBox();
            HideSuggestion();
            txtQuery.Focus();
            if (runSearch) OpenResults();
        }

        private void ShowSuggestion(string suggestion)
        {
            _pendingSuggestion = suggestion;
            lblSuggestion.Text = "Did you mean: " + suggestion + "?";
            // The link covers only the suggestion, after the fourteen-character prefix; "tenant"
            // gives LinkArea(14, 6).
            lblSuggestion.LinkArea = new LinkArea("Did you mean: ".Length, suggestion.Length);
            lblSuggestion.Visible = true;
        }

        private void HideSuggestion()
        {
            // Clearing the field turns a later link click into a no-op.
            _pendingSuggestion = null;
            lblSuggestion.Visible = false;
        }

        private void LblSuggestion_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_pendingSuggestion)) return;
            // Raises TextChanged too; the OpenResults call below stops the restarted timer.
            txtQuery.Text = _pendingSuggestion;
            txtQuery.SelectionStart = txtQuery.Text.Length;
            HideSuggestion();
            OpenResults();
        }

        private void OpenResults()
        {
            // Done before validation, so even a rejected submit cancels any pending or running
            // lookup.
            HideSuggestionBox();
            suggestTimer.Stop();
            _suggestRequestId++;
            string term = txtQuery.Text.Trim();

            if (string.IsNullOrEmpty(term))
            {
                lblStatus.Text = "Please type something to search.";
                txtQuery.Focus();
                return;
            }

            // A query made only of stop words has nothing left to search for -> warn.
            string query = SearchStopWords.StripFromQuery(term);
            if (string.IsNullOrWhiteSpace(query))
            {
                lblStatus.Text = "Please enter a more specific search term.";
                txtQuery.Focus();
                return;
            }

            // Scope is true for Headnote and false for the default Judgement button.
            bool headnoteScope = rbHeadnote.Checked;

            // A subscriber takes over completely, and the status label is left as it was.
            if (ResultsRequested != null)
            {
                ResultsRequested.Invoke(term, headnoteScope);
                return;
            }

            // Fallback: no host wired (this form used standalone) — own window.
            try
            {
                // GetRequiredService throws if the form cannot be resolved; the catch logs that
                // and shows the message.
                var resultsForm = _services.GetRequiredService<SearchResultsForm>();
                // The results window is owned by this form's owner when there is one, else by this
                // form.
                resultsForm.Show(Owner ?? this);
                resultsForm.Search(term, headnoteScope);

                string scope = headnoteScope ? "Headnote" : "Judgement";
                lblStatus.Text = $"Opened results for \"{term}\" in {scope}.";
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(FreeTextSearchForm));
                lblStatus.Text = "Unable to open results.";
                MessageBox.Show(ex.Message, "Search Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// The container also holds suggestTimer, so disposing it stops the timer along with the
        /// form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Designer code

        private System.ComponentModel.IContainer components = null;

        // Header
        private System.Windows.Forms.Panel headerPanel = null;
        private System.Windows.Forms.Label lblHeading = null;
        private System.Windows.Forms.Label lblSubHeading = null;

        // Center content
        private System.Windows.Forms.Panel centerPanel = null;
        private System.Windows.Forms.Panel searchBox = null;
        private System.Windows.Forms.Label lblSearchIcon = null;
        private System.Windows.Forms.TextBox txtQuery = null;
        private System.Windows.Forms.Button btnSearch = null;
        private System.Windows.Forms.Label lblHint = null;
        private System.Windows.Forms.Panel scopePanel = null;
        private System.Windows.Forms.Label lblScope = null;
        private System.Windows.Forms.RadioButton rbJudgement = null;
        private System.Windows.Forms.RadioButton rbHeadnote = null;
        private System.Windows.Forms.LinkLabel lblSuggestion = null;
        private System.Windows.Forms.ListBox lstSuggestions = null;
        /// <summary>
        /// The debounce timer: TextChanged starts it; its own tick and OpenResults stop it.
        /// </summary>
        private System.Windows.Forms.Timer suggestTimer = null;

        // Status bar
        private System.Windows.Forms.Panel statusBar = null;
        private System.Windows.Forms.Label lblStatus = null;

        /// <summary>
        /// The last control added docks first, so the header and then the status bar claim their
        /// edges before centerPanel fills the rest.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            SuspendLayout();

            // ---------- Header ----------
            headerPanel = new Panel { Dock = DockStyle.Top, Height = 64, BackColor = AppConstants.SidebarDark };
            lblHeading = new Label
            {
                Text = "🔍  Free Text Search",
                Dock = DockStyle.Top,
                Height = 36,
                ForeColor = AppConstants.White,
                Font = new Font("Segoe UI", 15F, FontStyle.Bold),
                Padding = new Padding(18, 8, 0, 0)
            };
            lblSubHeading = new Label
            {
                Text = "Search across the full judgment index (case, party, court, citation, advocate, judges…)",
                Dock = DockStyle.Top,
                Height = 24,
                ForeColor = AppConstants.SidebarText,
                Font = new Font("Segoe UI", 8.5F),
                Padding = new Padding(20, 0, 0, 0)
            };
            headerPanel.Controls.Add(lblSubHeading);
            headerPanel.Controls.Add(lblHeading);

            // ---------- Center content ----------
            centerPanel = new Panel { Dock = DockStyle.Fill, BackColor = AppConstants.ContentBg };

            searchBox = new Panel
            {
                Size = new Size(560, 46),
                BackColor = AppConstants.White,
                BorderStyle = BorderStyle.FixedSingle,
                Anchor = AnchorStyles.None
            };
            lblSearchIcon = new Label
            {
                Text = "🔍",
                Dock = DockStyle.Left,
                Width = 44,
                Font = new Font("Segoe UI Emoji", 13F),
                ForeColor = AppConstants.TextMuted,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
                BackColor = AppConstants.White
            };
            txtQuery = new TextBox
            {
                Dock = DockStyle.Fill,
                BorderStyle = BorderStyle.None,
                Font = new Font("Segoe UI", 13F),
                BackColor = AppConstants.White
            };
            WinFormsCompat.SetPlaceholder(txtQuery,
                "Type any word or phrase and press Enter…", true);
            txtQuery.KeyDown += TxtQuery_KeyDown;
            // Tab is a dialog key that raises no KeyDown, unless it is taken as input while the
            // dropdown has an entry to take.
            txtQuery.PreviewKeyDown += (_, e) => e.IsInputKey |= e.KeyCode == Keys.Tab && lstSuggestions.Visible && lstSuggestions.SelectedIndex >= 0;
            txtQuery.TextChanged += TxtQuery_TextChanged;
            suggestTimer = new System.Windows.Forms.Timer(components) { Interval = 450 };
            suggestTimer.Tick += SuggestTimer_Tick;
            // Padding gives the single-line TextBox some vertical breathing room inside the box.
            var txtWrap = new Panel { Dock = DockStyle.Fill, Padding = new Padding(0, 10, 10, 0), BackColor = AppConstants.White };
            txtWrap.Controls.Add(txtQuery);

            searchBox.Controls.Add(txtWrap);
            searchBox.Controls.Add(lblSearchIcon);

            btnSearch = new Button
            {
                Text = "Search",
                Size = new Size(140, 46),
                Anchor = AnchorStyles.None,
                FlatStyle = FlatStyle.Flat,
                BackColor = AppConstants.SidebarSelected,
                ForeColor = AppConstants.White,
                Font = new Font("Segoe UI", 11F, FontStyle.Bold),
                Cursor = Cursors.Hand,
                FlatAppearance = { BorderSize = 0 }
            };
            btnSearch.Click += BtnSearch_Click;

            scopePanel = new Panel
            {
                Size = new Size(360, 30),
                Anchor = AnchorStyles.None,
                BackColor = AppConstants.ContentBg
            };
            lblScope = new Label
            {
                Text = "Search in:",
                AutoSize = true,
                Location = new Point(0, 6),
                Font = new Font("Segoe UI", 9.5F, FontStyle.Bold),
                ForeColor = AppConstants.TextDark,
                BackColor = AppConstants.ContentBg
            };
            rbJudgement = new RadioButton
            {
                Text = "Judgement",
                AutoSize = true,
                Checked = true,
                Location = new Point(74, 4),
                Font = new Font("Segoe UI", 9.5F),
                ForeColor = AppConstants.TextDark,
                BackColor = AppConstants.ContentBg,
                Cursor = Cursors.Hand
            };
            rbHeadnote = new RadioButton
            {
                Text = "Headnote",
                AutoSize = true,
                Location = new Point(182, 4),
                Font = new Font("Segoe UI", 9.5F),
                ForeColor = AppConstants.TextDark,
                BackColor = AppConstants.ContentBg,
                Cursor = Cursors.Hand
            };
            scopePanel.Controls.Add(lblScope);
            scopePanel.Controls.Add(rbJudgement);
            scopePanel.Controls.Add(rbHeadnote);

            // "Did you mean?" — only shown when no prefix suggestion matched the typed term.
            lblSuggestion = new LinkLabel
            {
                AutoSize = false,
                Size = new Size(560, 22),
                Anchor = AnchorStyles.None,
                Font = new Font("Segoe UI", 9.5F),
                LinkColor = AppConstants.SidebarSelected,
                ActiveLinkColor = AppConstants.SidebarSelected,
                VisitedLinkColor = AppConstants.SidebarSelected,
                ForeColor = AppConstants.TextMuted,
                BackColor = AppConstants.ContentBg,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Visible = false,
                Cursor = Cursors.Hand
            };
            lblSuggestion.LinkClicked += LblSuggestion_LinkClicked;
            lstSuggestions = new ListBox
            {
                Size = new Size(560, 160),
                Anchor = AnchorStyles.None,
                Font = new Font("Segoe UI", 10.5F),
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = AppConstants.White,
                ForeColor = AppConstants.TextDark,
                IntegralHeight = true,
                Visible = false,
                Cursor = Cursors.Hand
            };
            lstSuggestions.Click += LstSuggestions_Click;
            lstSuggestions.DoubleClick += LstSuggestions_DoubleClick;
            lblHint = new Label
            {
                Text = "Results open in a viewer with the document on top and the result list below.",
                AutoSize = false,
                Size = new Size(720, 22),
                Anchor = AnchorStyles.None,
                Font = new Font("Segoe UI", 9F),
                ForeColor = AppConstants.TextMuted,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };

            centerPanel.Controls.Add(lstSuggestions);
            centerPanel.Controls.Add(searchBox);
            centerPanel.Controls.Add(btnSearch);
            centerPanel.Controls.Add(scopePanel);
            centerPanel.Controls.Add(lblSuggestion);
            centerPanel.Controls.Add(lblHint);
            centerPanel.Resize += (_, __) => LayoutCenter();

            // ---------- Status bar ----------
            statusBar = new Panel { Dock = DockStyle.Bottom, Height = 26, BackColor = AppConstants.SidebarDark };
            lblStatus = new Label
            {
                Dock = DockStyle.Fill,
                Text = "Ready.",
                ForeColor = AppConstants.SidebarText,
                Font = new Font("Segoe UI", 8.5F),
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Padding = new Padding(12, 0, 0, 0)
            };
            statusBar.Controls.Add(lblStatus);

            // ---------- Form ----------
            Controls.Add(centerPanel);
            Controls.Add(statusBar);
            Controls.Add(headerPanel);

            AutoScaleMode = AutoScaleMode.Font;
            BackColor = AppConstants.ContentBg;
            Text = "Free Text Search  -  TALROMEX";
            StartPosition = FormStartPosition.CenterParent;
            MinimumSize = new Size(720, 420);
            Size = new Size(900, 540);

            Load += FreeTextSearchForm_Load;
            ResumeLayout(true);
        }

        /// <summary>Centres the search box + button within the content area.</summary>
        private void LayoutCenter()
        {
            int w = centerPanel.Width;
            int h = centerPanel.Height;

            // The 75 px shift centres the box, the 10 px gap and the 140 px button as one group. A
            // width of 900 gives 450 - 280 - 75 = 95, so the group spans 95 to 805.
            int boxX = (w / 2) - (searchBox.Width / 2) - 75;
            int boxY = (h / 2) - (searchBox.Height / 2);
            searchBox.Location = new Point(boxX, boxY);
            btnSearch.Location = new Point(searchBox.Right + 10, searchBox.Top);
            scopePanel.Location = new Point(searchBox.Left, searchBox.Bottom + 12);
            // Moves the dropdown only while it is shown, since its size depends on the current
            // item count.
            if (lstSuggestions.Visible) PositionSuggestionBox();
            lblSuggestion.Location = new Point(searchBox.Left, scopePanel.Bottom + 8);
            // The hint is centred on its own width, below the correction link.
            lblHint.Location = new Point((w / 2) - (lblHint.Width / 2), lblSuggestion.Bottom + 10);
        }

        #endregion
    }
}
