/*
 * Turns an Act name and a section typed into two text boxes into search criteria, then hands them
 * to whoever subscribes to SearchRequested; this form does not run the query itself. On load it
 * checks whether the search index exists. If the index is missing, the inputs and the button are
 * disabled. Otherwise Act-title suggestions are fetched on a background task and attached to the
 * Act box on the UI thread. Pressing Enter in the section box and clicking Search both lead to
 * OpenResults.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Talromex.Models;
using Talromex.Services;
using Talromex.Utilities;

namespace Talromex.Forms
{
    /// <summary>
    /// "Act & Section search" – optimised for one pattern: finding which judgements
    /// apply / cite a particular Act and a particular section of that Act
    /// (e.g. "Negotiable Instruments Act" + "138").
    /// Either field may be filled in on its own.
    /// </summary>
    public partial class ActSectionSearchForm : BaseForm
    {
        private readonly ILuceneSearchService _searchService;
        private readonly IActIndexService _actIndexService;
        private readonly IExceptionLogger _logger;

        /// <summary>Raised when the user runs a search; the parent opens the Results form.</summary>
        public event Action<AdvancedSearchCriteria, string> SearchRequested;

        public ActSectionSearchForm(ILuceneSearchService searchService, IActIndexService actIndexService, IExceptionLogger logger)
        {
            _searchService = searchService;
            _actIndexService = actIndexService;
            _logger = logger;
            InitializeComponent();
        }

        private void ActSectionSearchForm_Load(object sender, EventArgs e)
        {
            // Centres the card once at load; after that, the centerPanel Resize handler keeps it
            // centred.
            LayoutCenter();
            if (!_searchService.IndexExists)
            {
                lblStatus.Text = "Index not found at: " + AppConstants.LuceneIndexPath;
                btnSearch.Enabled = false;
                txtAct.Enabled = false;
                txtSection.Enabled = false;
            }
            else
            {
                lblStatus.Text = "Ready. Enter an Act name and/or a Section to begin.";
                LoadActAutoComplete();
                txtAct.Focus();
            }
        }

        /// <summary>Auto-complete Act names from the Acts master list (background load).</summary>
        private void LoadActAutoComplete()
        {
            // Without the Acts index, no suggestions load and the Act box stays a plain text box.
            if (!_actIndexService.IndexExists) return;

            System.Threading.Tasks.Task.Run(() =>
            {
                // A failure is logged and becomes an empty list, so the continuation sees Count 0
                // and leaves auto-complete unset instead of faulting.
                try { return _actIndexService.GetActTitleSuggestions(); }
                catch (Exception ex) { _logger.Log(ex, nameof(ActSectionSearchForm)); return Array.Empty<string>(); }
            }).ContinueWith(t =>
            {
                // The continuation runs on the captured UI context, so it may touch txtAct; the
                // disposal checks cover the form closing before the load finishes.
                if (IsDisposed || txtAct.IsDisposed || t.Result.Count == 0) return;
                var source = new AutoCompleteStringCollection();
                source.AddRange(t.Result.ToArray());
                txtAct.AutoCompleteCustomSource = source;
                txtAct.AutoCompleteSource = AutoCompleteSource.CustomSource;
                txtAct.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void Input_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Keeps the text box from also processing the Enter key.
                e.SuppressKeyPress = true;
                OpenResults();
            }
        }

        private void BtnSearch_Click(object sender, EventArgs e) => OpenResults();

        private void OpenResults()
        {
            var act = txtAct.Text.Trim();
            var section = txtSection.Text.Trim();

            // Whitespace-only entries count as empty after Trim; if both are empty, no event is
            // raised.
            if (act.Length == 0 && section.Length == 0)
            {
                lblStatus.Text = "Please enter an Act name and/or a Section number.";
                txtAct.Focus();
                return;
            }

            // Combine both inputs into one query.
            var combined = string.Join(" ", new[] { act, section }.Where(s => s.Length > 0));
            // For example, "Negotiable Instruments Act" and "138" give AnyText "Negotiable
            // Instruments Act 138"; with only "138" filled in, AnyText is "138".
            var criteria = new AdvancedSearchCriteria
            {
                AnyText = combined,
                MatchAll = true   // AND: require the Act and/or the section in the judgement
            };

            var parts = new System.Collections.Generic.List<string>();
            if (act.Length > 0) parts.Add("Act: " + act);
            if (section.Length > 0) parts.Add("Section: " + section);
            // For the same example this reads "Act: Negotiable Instruments Act  AND  Section: 138"
            // and is passed along for display.
            var summary = string.Join("  AND  ", parts);

            lblStatus.Text = "Opening results…";
            // With no subscriber, only the status text changes.
            SearchRequested?.Invoke(criteria, summary);
        }
    }
}
