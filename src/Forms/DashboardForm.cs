/*
 * Hosts the main window: a sidebar menu, a top bar, a footer and a content area that shows either
 * a three-column dashboard grid or one embedded module form. On load it checks the license for
 * this machine and exits the application if any check fails or cannot be completed. It then fills
 * the footer, starts the clock and fills the cards behind a loading overlay. Sidebar items,
 * top-bar buttons and card links carry a navigation name in their Tag and all meet in Navigate,
 * which picks a module and passes a form factory to EmbedChild. Only one child form is embedded at
 * a time, tracked in _embeddedChild, and closing it brings the grid back. Two cards are filled by
 * background tasks whose results are applied on the UI thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Talromex.Repositories;
using Talromex.Services;
using Talromex.Utilities;
using Talromex.Models;
using Microsoft.Extensions.DependencyInjection;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Talromex.Forms
{
    /// <summary>
    /// The window is built in code by InitializeComponent and the Build* methods. The injected
    /// services are stored by the constructor and are first called once the Load event runs.
    /// </summary>
    public class DashboardForm : BaseForm
    {
        /// <summary>
        /// Tag value put on every row AddLongNoteRow creates, loading rows included.
        /// ClearLongNoteRows uses it to remove those rows and leave any other control in the body.
        /// </summary>
        private const string LongNoteTag = "longnote";

        /// <summary>
        /// Container used to resolve each module form at the moment it is embedded or shown,
        /// through GetRequiredService inside the factories passed to EmbedChild.
        /// </summary>
        private readonly IServiceProvider _services;
        private readonly IJudgmentRepository _judgmentRepository;
        /// <summary>
        /// Serves the recent-judgements query, the judgement-id lookups behind clicked rows, law
        /// points and citations, and the local index dates shown in Update Record.
        /// </summary>
        private readonly ILuceneSearchService _searchService;
        /// <summary>
        /// Used only by RunSelectedIndexUpdates, which pulls judgement, citation and acts data into
        /// the local index.
        /// </summary>
        private readonly ILuceneIndexService _indexService;
        private readonly ILicenseService _licenseService;
        /// <summary>
        /// Asked for the machine id only when ApplicationSession.MachineId is empty. That id keys
        /// the license checks, the registration lookup and the Update Record user line.
        /// </summary>
        private readonly IMachineService _machineService;
        /// <summary>
        /// Each caught exception in this form is logged here, with the form name as its source,
        /// before any message box is shown.
        /// </summary>
        private readonly IExceptionLogger _logger;
        /// <summary>
        /// Local case list that LoadCaseStatus reads to count cases per status and today's
        /// hearings.
        /// </summary>
        private readonly CaseStore _caseStore;
        /// <summary>
        /// Server repository that supplies the latest law points and the server-side last-modified
        /// date. Calls to it run either inside a background task or inside a try block that turns a
        /// failure into a message.
        /// </summary>
        private readonly ICaseMySqlRepository _caseMySqlRepository;
        /// <summary>
        /// Read only by GetRegisteredUserStatus, to name the client or agent registered for this
        /// machine.
        /// </summary>
        private readonly IRegistrationKeyRepository _registrationKeyRepository;
        private readonly ITaskRepository _taskRepository;
        private readonly INoticeRepository _noticeRepository;
        private readonly IDraftRepository _draftRepository;
        private readonly IInvoiceRepository _invoiceRepository;
        /// <summary>
        /// Register of judgements the user has opened. The dashboard card reads its newest five,
        /// the popup reads all of it, and Clear All empties it.
        /// </summary>
        private readonly IRecentJudgmentService _recentJudgments;
        /// <summary>
        /// The single module form currently docked in the content area, or null while the dashboard
        /// grid is showing. EmbedChild sets it; CloseEmbeddedChild and EmbeddedChild_Closed clear
        /// it.
        /// </summary>
        private Form _embeddedChild;
        /// <summary>
        /// Non-null only between ShowLoadingOverlay and HideLoadingOverlay. The null check in
        /// ShowLoadingOverlay relies on it so that a second overlay is never stacked on the first.
        /// </summary>
        private Panel _loadingOverlay;
        /// <summary>
        /// AddMenuItem sets this for the item created with selected: true, and SelectMenuItem
        /// restyles the previous item before replacing it. The hover handlers leave this item's
        /// colours alone.
        /// </summary>
        private Panel _selectedMenuItem;     // sidebar: currently active nav item

        // Case status counts: (label, count, color)
        private readonly (string Label, int Count, Color Color)[] _caseStatus =
        {
            ("Pending",         0, AppConstants.AccentBlue),
            ("In Progress",     0, AppConstants.AccentAmber),
            ("Hearing Today",   0, AppConstants.AccentGreen),
            ("Awaiting Orders", 0, AppConstants.AccentPurple),
            ("Disposed",        0, AppConstants.AccentTeal),
            ("Closed",          0, AppConstants.AccentRed),
        };

        /// <summary>
        /// Every dependency is stored before InitializeComponent runs. Building the widgets uses
        /// none of these services, and data loading waits for the Load event.
        /// </summary>
        public DashboardForm(IServiceProvider services,
                             IJudgmentRepository judgmentRepository,
                             ILuceneSearchService searchService,
                             ILuceneIndexService indexService,
                             ILicenseService licenseService,
                             IMachineService machineService,
                             IExceptionLogger logger,
                             CaseStore caseStore,
                             ICaseMySqlRepository caseMySqlRepository,
                             IRegistrationKeyRepository registrationKeyRepository,
                             ITaskRepository taskRepository,
                             INoticeRepository noticeRepository,
                             IDraftRepository draftRepository,
                             IInvoiceRepository invoiceRepository,
                             IRecentJudgmentService recentJudgments)
        {
            _services = services;
            _judgmentRepository = judgmentRepository;
            _searchService = searchService;
            _indexService = indexService;
            _licenseService = licenseService;
            _machineService = machineService;
            _logger = logger;
            _caseStore = caseStore;
            _caseMySqlRepository = caseMySqlRepository;
            _registrationKeyRepository = registrationKeyRepository;
            _taskRepository = taskRepository;
            _noticeRepository = noticeRepository;
            _draftRepository = draftRepository;
            _invoiceRepository = invoiceRepository;
            _recentJudgments = recentJudgments;
            // InitializeComponent reaches _legendValues through MakeLegend. That dictionary
            // already exists here because field initializers run before the constructor body,
            // wherever the field is declared in the class.
            InitializeComponent();
        }

        /// <summary>
        /// Runs two guarded stages. The license stage must succeed completely: an invalid license,
        /// a clock set back, an expired demo or license, or any exception each shows a message,
        /// calls Application.Exit and returns. The display stage is best effort: a failure there is
        /// logged and the dashboard still loads.
        /// </summary>
        private void DashboardForm_Load(object sender, EventArgs e)
        {
            // Both locals are declared outside the first try so the second stage can read them.
            // Every path through the first block either assigns both or returns, which satisfies
            // definite assignment.
            string machineId;
            DemoStatus demo;
            try
            {
                // Reuses the id the session already holds and asks the machine service only when
                // it is null. The result is written back so later lookups, such as
                // GetRegisteredUserStatus, find it without asking again.
                machineId = ApplicationSession.MachineId ?? _machineService.GetMachineId();
                ApplicationSession.MachineId = machineId;

                // The license must be valid for this exact machine id. Otherwise the user is told
                // to register again and the application ends before any dashboard data is read.
                if (!_licenseService.HasValidLocalLicense(machineId))
                {
                    MessageBox.Show(
                        "License is not valid for this computer. Please register again.",
                        "TALROMEX License",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    Application.Exit();
                    return;
                }

                // Demo status is read once and reused for the clock and expiry checks below and
                // for the footer text in ShowDemoStatus.
                demo = _licenseService.GetDemoStatus(machineId);

                // Clock tampering is tested before expiry. A machine whose clock was set back
                // therefore gets the clock message, even if the expiry date has also passed.
                if (demo.IsClockTampered)
                {
                    MessageBox.Show(
                        "The system clock appears to have been set back.\n" +
                        "\n" +
                        "Please set your computer's date and time correctly to continue using TALROMEX.",
                        "TALROMEX",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    Application.Exit();
                    return;
                }

                if (demo.IsExpired)
                {
                    // One message covers both cases: IsDemo picks the word used in the body and
                    // the matching caption. The expiry is converted with ToLocalTime and shown as
                    // day-month-year.
                    string type = demo.IsDemo ? "demo" : "license";
                    MessageBox.Show(
                        $"Your {type} expired on {demo.ExpiryDate.ToLocalTime():dd-MM-yyyy}.\n\n" +
                        "Please contact the vendor to continue using TALROMEX.",
                        demo.IsDemo ? "TALROMEX Demo Expired" : "TALROMEX License Expired",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    Application.Exit();
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any exception during verification, including one from the machine id lookup, is
                // treated as an unverifiable license. It is logged and the application exits.
                _logger.Log(ex, nameof(DashboardForm));
                MessageBox.Show(
                    "Unable to verify the license for this computer. Please register again.",
                    "TALROMEX License",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                Application.Exit();
                return;
            }

            try
            {
                // The registration is fetched at most once per session. If ApplicationSession
                // already holds one, it is reused and the license service is not asked again.
                if (ApplicationSession.CurrentRegistration == null)
                    ApplicationSession.CurrentRegistration =
                        _licenseService.GetActiveRegistration(machineId);

                // A null registration leaves the build-time name text in the top bar and footer
                // unchanged.
                var reg = ApplicationSession.CurrentRegistration;

                // Top bar and footer show the registered advocate.
                if (reg != null)
                {
                    lblUserName.Text     = reg.AdvocateName;
                    // Uses the same "caption : value" layout that MakeFooterBlock gave this label
                    // when it was built.
                    lblFooterUser.Text   = "User : " + reg.AdvocateName;
                }

                // Runs inside this try, so an error while formatting the demo status is logged and
                // the footer keeps its build-time text.
                ShowDemoStatus(demo);
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(DashboardForm));
                // Continue loading the dashboard even so.
            }

            // Shows the current time immediately instead of waiting for the first tick. The
            // timer's 1000 ms interval is set in InitializeComponent.
            UpdateClock();
            clockTimer.Start();

            // Sizes the grid before anything is painted. From here on, ContentPanel_Resize keeps
            // it in step with the content panel.
            UpdateDashboardLayoutBounds();

            // Show the loading overlay immediately, then fill the dashboard cards
            // once painting is underway. The finally below always removes the overlay.
            ShowLoadingOverlay();
            // BeginInvoke queues the fill to run after Load returns, so the form and the overlay
            // can paint first. LoadCaseStatus and PopulateRecentlyOpened finish inside the
            // callback. PopulateRecentJudgments and PopulateLongNotes only start background tasks,
            // so the overlay is gone before their data arrives; their own loading rows cover that
            // gap.
            BeginInvoke(new Action(() =>
            {
                try
                {
                    try
                    {
                        // The outer catch matters mainly for PopulateRecentJudgments and
                        // PopulateLongNotes. Neither has a try around the synchronous setup it
                        // does before starting its task.
                        LoadCaseStatus();
                        PopulateRecentJudgments();
                        PopulateRecentlyOpened();
                        PopulateLongNotes();
                    }
                    catch (Exception ex)
                    {
                        _logger.Log(ex, nameof(DashboardForm));
                    }
                }
                finally
                {
                    // In finally so the overlay is removed even when a loader throws.
                    HideLoadingOverlay();
                }
            }));
        }

        /// <summary>
        /// Covers the content area with a full-size panel that holds a bordered card with a marquee
        /// bar and a caption. Nothing happens if an overlay already exists or if the content panel
        /// is missing or disposed.
        /// </summary>
        private void ShowLoadingOverlay()
        {
            if (_loadingOverlay != null || content == null || content.IsDisposed) return;

            // Docking to fill and being brought to the front lets the overlay hide the grid, which
            // stays underneath untouched.
            _loadingOverlay = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = AppConstants.ContentBg
            };

            Panel card = new Panel
            {
                Size = new Size(260, 96),
                BackColor = AppConstants.White
            };
            // The card draws its own one-pixel border. The rectangle is one pixel smaller than the
            // card in each direction, so the right and bottom edges fall inside the client area.
            card.Paint += (_, e) =>
            {
                using var pen = new Pen(AppConstants.CardBorder);
                e.Graphics.DrawRectangle(pen, 0, 0, card.Width - 1, card.Height - 1);
            };

            // A marquee bar animates on its own, so the loaders never have to report progress to
            // it. Its width is the card width less 24 px on each side: 260 − 48 = 212.
            ProgressBar bar = new ProgressBar
            {
                Style = ProgressBarStyle.Marquee,
                MarqueeAnimationSpeed = 30,
                Location = new Point(24, 24),
                Size = new Size(card.Width - 48, 14)
            };
            Label lbl = new Label
            {
                Text = "Loading dashboard…",
                AutoSize = false,
                Dock = DockStyle.Bottom,
                Height = 32,
                Font = new Font("Segoe UI", 10f, FontStyle.Bold),
                ForeColor = AppConstants.TextDark,
                TextAlign = ContentAlignment.MiddleCenter
            };
            card.Controls.Add(bar);
            card.Controls.Add(lbl);

            _loadingOverlay.Controls.Add(card);
            // Re-centres the card whenever the overlay is resized, for example when the window is
            // maximised while loading.
            _loadingOverlay.Resize += (_, __) => CenterCard();
            void CenterCard()
            {
                // Clamped at 0 so the card stays at the top left when the overlay is smaller than
                // the card. Example: an 800 × 600 overlay places the 260 × 96 card at (270, 252).
                int x = Math.Max(0, (_loadingOverlay.ClientSize.Width - card.Width) / 2);
                int y = Math.Max(0, (_loadingOverlay.ClientSize.Height - card.Height) / 2);
                card.Location = new Point(x, y);
            }

            // Added to content and then brought to the front of the z-order, so it covers both the
            // grid and any embedded child.
            content.Controls.Add(_loadingOverlay);
            _loadingOverlay.BringToFront();
            CenterCard();
            // Update forces an immediate repaint, so the overlay is on screen before the queued
            // fill starts occupying the UI thread.
            _loadingOverlay.Update();
        }

        /// <summary>Removes the loading overlay if it is still showing.</summary>
        private void HideLoadingOverlay()
        {
            // A second call returns at once, because the first call clears the field.
            if (_loadingOverlay == null) return;
            // Removed from content before disposal. The field is then cleared so
            // ShowLoadingOverlay can build a new overlay later.
            content.Controls.Remove(_loadingOverlay);
            _loadingOverlay.Dispose();
            _loadingOverlay = null;
        }

        /// <summary>
        /// Shows "Demo : N day(s)" while the local demo is on offer, otherwise the
        /// license validity or expiry warning.
        /// </summary>
        private void ShowDemoStatus(DemoStatus demo)
        {
            // Returns silently if the footer has not been built, which leaves the status text as
            // it was.
            if (lblFooterValid == null) return;

            if (!demo.HasRegistration)
            {
                // The register has not been loaded on this computer yet, so no date
                // range is known — report the full demo rather than a guess.
                lblFooterValid.Text = $"Demo : {2} day(s)";
                return;
            }

            // Example: a license with 30 days left shows "Licensed : 30 day(s) remaining (till …)"
            // in green. A demo with 1 day or fewer, including zero or a negative count, shows the
            // last-day text in red.
            string kind = demo.IsDemo ? "Demo" : "Licensed";
            int left = demo.DaysRemaining;
            lblFooterValid.Text = left <= 1
                ? $"{kind} : Last day (expires {demo.ExpiryDate.ToLocalTime():dd-MM-yyyy})"
                : $"{kind} : {left} day(s) remaining (till {demo.ExpiryDate.ToLocalTime():dd-MM-yyyy})";
            // The colour follows the same one-day threshold as the text: red at 1 day or fewer,
            // otherwise gold for a demo and green for a license.
            lblFooterValid.ForeColor = left <= 1
                ? AppConstants.AccentRed
                : demo.IsDemo ? AppConstants.Gold : AppConstants.AccentGreen;
        }

        /// <summary>
        /// Recounts cases per status from the local store, writes each legend value, sets the total
        /// and today labels when they exist, and asks the donut to repaint. An exception partway
        /// through is logged, and any label not yet written keeps its previous value.
        /// </summary>
        private void LoadCaseStatus()
        {
            try
            {
                // One snapshot of the store feeds every count in this pass, so the legend, the
                // totals and the donut agree with each other.
                IReadOnlyList<CaseItem> items = _caseStore.GetAll();
                int total = items.Count;
                for (int i = 0; i < _caseStatus.Length; i++)
                {
                    string label = _caseStatus[i].Label;
                    // Status text is compared without regard to case against the six legend
                    // labels. A case whose status matches none of them counts toward the total but
                    // toward no segment, so the percentages can add up to less than 100.
                    int count = items.Count(c => string.Equals(c.Status, label, StringComparison.OrdinalIgnoreCase));
                    // Writes straight into the array element. The readonly field only stops the
                    // array itself being replaced, and DonutPanel_Paint reads these counts.
                    _caseStatus[i].Count = count;
                    // Relies on MakeLegend having registered a value label under exactly the same
                    // text. The dictionary uses the default comparer, which is ordinal and
                    // case-sensitive.
                    if (_legendValues.TryGetValue(label, out Label valueLabel))
                    {
                        // The zero check avoids dividing by an empty store. Example: 3 of 8 cases
                        // gives 37.5, printed with the 00.00 pattern as "3 (37.50%)"; an empty
                        // store gives "0 (00.00%)".
                        double percent = total == 0 ? 0 : count * 100.0 / total;
                        valueLabel.Text = $"{count} ({percent:00.00}%)";
                    }
                }

                if (lblStatTotalCases != null) lblStatTotalCases.Text = total.ToString("N0");
                // A case counts as a hearing today when the date part of its next hearing equals
                // today; a null NextHearing never matches. The count is padded to two digits, so 7
                // shows as "07".
                if (lblStatTodayHearings != null) lblStatTodayHearings.Text = items.Count(c =>
                    c.NextHearing?.Date == DateTime.Today).ToString("00");
                // Null-conditional because the panel may not have been built. Invalidate only
                // queues a repaint, which then reads the counts stored above.
                donutPanel?.Invalidate();
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(DashboardForm));
            }
        }

        /// <summary>
        /// Shows a loading row, fetches the 20 latest judgements by case date on a thread-pool
        /// task, and rebuilds the rows on the UI thread when the task finishes. Must be called on
        /// the UI thread, because the continuation's scheduler is taken from the synchronization
        /// context current at the call.
        /// </summary>
        private void PopulateRecentJudgments()
        {
            if (recentJudgmentsBody == null) return;

            // Removed rows are disposed, which also unhooks their resize handlers from the body.
            foreach (Control old in recentJudgmentsBody.Controls.Cast<Control>().ToList()) old.Dispose();
            recentJudgmentsBody.Controls.Clear();
            // The loading row gets no click handler. The continuation disposes it together with
            // any other rows.
            AddJudgmentRow(recentJudgmentsBody, "Loading recent judgements…", string.Empty, string.Empty);

            Task
                .Run(() =>
                {
                    try
                    {
                        // Runs off the UI thread, so nothing inside this lambda touches a control.
                        return _searchService.GetLatestByCaseDate(20);
                    }
                    catch (Exception ex)
                    {
                        _logger.Log(ex, nameof(DashboardForm));
                        // Null tells the continuation that the query failed, which it reports
                        // differently from an empty list.
                        return (IReadOnlyList<SearchHit>)null;
                    }
                })
                .ContinueWith(t =>
                {
                    // The form or the card may have been disposed while the query ran. Touching
                    // the body then would throw, so the continuation returns.
                    if (recentJudgmentsBody == null || recentJudgmentsBody.IsDisposed) return;
                    foreach (Control old in recentJudgmentsBody.Controls.Cast<Control>().ToList()) old.Dispose();
                    recentJudgmentsBody.Controls.Clear();
                    // Reading t.Result does not throw here, because the task body catches every
                    // exception and returns null instead.
                    IReadOnlyList<SearchHit> hits = t.Result;
                    if (hits == null)
                    {
                        AddJudgmentRow(recentJudgmentsBody, "Unable to load recent judgements.", string.Empty, string.Empty);
                    }
                    else if (hits.Count == 0)
                    {
                        AddJudgmentRow(recentJudgmentsBody, "No judgements available in the index.", string.Empty, string.Empty);
                    }
                    else
                    {
                        // Sorts the hits newest first by parsed case date. A value that matches
                        // none of the fixed formats and does not parse in the current culture
                        // sorts as DateTime.MinValue, which puts it last. OrderByDescending is
                        // stable, so hits with equal dates keep the order the service returned
                        // them in.
                        var ordered = hits
                            .OrderByDescending(h =>
                            {
                                string raw = Pick(h, CaseDateFields);
                                // Exact formats are tried first with the invariant culture, so
                                // day-first values such as dd-MM-yyyy are read day first whatever
                                // the machine's culture. The general parse runs only when none of
                                // them match.
                                string[] formats = { "dd-MM-yyyy", "dd/MM/yyyy", "yyyy-MM-dd", "dd-MM-yyyy HH:mm:ss", "yyyy-MM-dd HH:mm:ss" };
                                // Pick never returns null, so Trim is always possible. An empty
                                // value fails both parses and sorts last.
                                if (DateTime.TryParseExact(raw.Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ||
                                    DateTime.TryParse(raw, out d))
                                    return d.Date;
                                return DateTime.MinValue;
                            })
                            .ToList();
                        // Each row shows the title, the subtitle and the reformatted date, and is
                        // then wired so that a click anywhere on it opens this hit.
                        foreach (SearchHit hit in ordered)
                        {
                            var row = AddJudgmentRow(
                                recentJudgmentsBody,
                                BuildJudgmentTitle(hit),
                                BuildJudgmentSubtitle(hit),
                                FormatJudgmentDate(Pick(hit, CaseDateFields)));
                            MakeJudgmentRowClickable(row, hit);
                        }
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Adds a loading row, fetches the 20 most recent law points from the server on a
        /// thread-pool task, and then, on the UI thread, replaces every tagged row with the result.
        /// Rows are not cleared first, so during a refresh the previous notes stay visible with the
        /// loading row after them.
        /// </summary>
        private void PopulateLongNotes()
        {
            if (longNotesBody == null) return;

            AddLongNoteRow(longNotesBody, "Loading latest law points…", string.Empty);

            Task
                .Run(() =>
                {
                    try
                    {
                        // The server call runs off the UI thread. A failure is logged and mapped
                        // to null.
                        return _caseMySqlRepository.GetRecentLongNotes(20);
                    }
                    catch (Exception ex)
                    {
                        _logger.Log(ex, nameof(DashboardForm));
                        // A bare null gives no type, so the lambda's return type is taken from the
                        // other return, the repository's list of notes.
                        return null;
                    }
                })
                .ContinueWith(t =>
                {
                    if (longNotesBody == null || longNotesBody.IsDisposed) return;
                    // This also removes the loading row, because AddLongNoteRow tags every row it
                    // makes.
                    ClearLongNoteRows(longNotesBody);

                    IReadOnlyList<CaseLongNote> notes = t.Result;
                    if (notes == null)
                    {
                        // Null means the query threw. The message mentions the server because this
                        // data comes only from the server repository.
                        AddLongNoteRow(longNotesBody, "Unable to load law points. Could not reach the server.", string.Empty);
                        return;
                    }
                    if (notes.Count == 0)
                    {
                        AddLongNoteRow(longNotesBody, "No law points available.", string.Empty);
                        return;
                    }

                    // Sorted newest first here. Notes without a date sort as DateTime.MinValue and
                    // come last.
                    foreach (CaseLongNote n in notes.OrderByDescending(n => n.Date ?? DateTime.MinValue))
                    {
                        // A missing date leaves the date label empty; the note text still shows.
                        Panel row = AddLongNoteRow(longNotesBody, n.Note, n.Date?.ToString("dd-MM-yyyy") ?? string.Empty);
                        WireLongNoteClick(row, n);
                    }
                    // Scrolls the list back to the top so the newest note is visible after a
                    // refresh.
                    longNotesBody.AutoScrollPosition = new Point(0, 0);
                },
                TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>Removes just the law-point rows, leaving any other control in the body.</summary>
        private static void ClearLongNoteRows(Panel body)
        {
            // Walks backwards so that RemoveAt does not shift the indices still to be visited.
            for (int i = body.Controls.Count - 1; i >= 0; i--)
            {
                // Only Panels carrying LongNoteTag are removed; anything else in the body stays
                // where it is.
                if (body.Controls[i] is Panel row && row.Tag as string == LongNoteTag)
                {
                    body.Controls.RemoveAt(i);
                    // Disposing the row also runs the Disposed handler set in AddLongNoteRow,
                    // which unhooks the row from the body's SizeChanged event.
                    row.Dispose();
                }
            }
        }

        /// <summary>
        /// In Windows Forms a click on a child label is not raised on its parent. The hand cursor
        /// and the handler are therefore attached to the row and, recursively, to every control
        /// inside it.
        /// </summary>
        private void WireLongNoteClick(Control control, CaseLongNote note)
        {
            control.Cursor = Cursors.Hand;
            control.Click += (_, __) => OpenLongNoteJudgement(note);
            foreach (Control child in control.Controls)
                WireLongNoteClick(child, note);
        }

        /// <summary>
        /// Opens the judgement a law point was taken from, matched on its
        /// judgement_id. If that id is not in the local index the case number
        /// is passed to the search instead.
        /// </summary>
        private void OpenLongNoteJudgement(CaseLongNote note)
        {
            try
            {
                // A blank judgement id skips the index lookup and goes straight to the case-number
                // fallback.
                SearchHit hit = string.IsNullOrWhiteSpace(note.JudgementId)
                    ? null
                    : _searchService.FindByJudgementId(note.JudgementId);
                if (hit != null)
                {
                    OpenJudgement(hit);
                    return;
                }
                // Falls back to a text search on the case number with headnote search off.
                // OpenSearchResults defers the embed through BeginInvoke.
                if (!string.IsNullOrWhiteSpace(note.CaseNumber))
                {
                    OpenSearchResults(note.CaseNumber, false);
                    return;
                }
                // Reached only when neither the id nor a case number leads anywhere.
                MessageBox.Show("No matching judgement was found in the local index.", "TALROMEX", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(DashboardForm));
                MessageBox.Show("Unable to open the linked judgement.", "TALROMEX", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Pick tries each list in order, raw index field first and plain field second, and takes
        /// the first value that is not blank.
        /// </summary>
        private static readonly string[] ApplicantFields = { "tblcase.applicant_name_raw", "tblcase.applicant_name" };
        private static readonly string[] RespondentFields = { "tblcase.respondent_name_raw", "tblcase.respondent_name" };
        private static readonly string[] CaseNumberFields = { "tblcase.case_number_raw", "tblcase.case_number" };
        private static readonly string[] CourtFields = { "tblcase.court_raw", "tblcase.court" };
        private static readonly string[] CaseTopicFields = { "tblcase.case_topic_raw", "tblcase.case_topic" };
        /// <summary>
        /// The case date fields drive both the sort in PopulateRecentJudgments and the date column
        /// of each judgement row.
        /// </summary>
        private static readonly string[] CaseDateFields = { "tblcase.case_date_raw", "tblcase.case_date" };

        /// <summary>
        /// Creates one notes row at the bottom of the list, mirroring AddJudgmentRow:
        /// a 🗒 glyph, the note text wrapping beside it, and the case date on the right.
        /// A flow row is stretched to the panel width and re-wrapped whenever the panel
        /// resizes, exactly as the judgments list does.
        /// </summary>
        private Panel AddLongNoteRow(Panel body, string note, string date)
        {
            // A FlowLayoutPanel stacks rows in Controls order and ignores docking, so there the
            // row is left undocked and given the body's width. A plain Panel body gets a
            // top-docked row instead.
            bool isFlow = body is FlowLayoutPanel;

            Panel row = new Panel
            {
                Dock = isFlow ? DockStyle.None : DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = AppConstants.White,
                Padding = new Padding(2, 8, 6, 10),
                Tag = LongNoteTag
            };

            if (isFlow)
            {
                // Example: a body whose client area is 320 px wide with no padding gives a 320 px
                // row. A body with no width yet leaves the default width, and rewrap fixes it once
                // the body is sized.
                int rowWidth = Math.Max(0, body.ClientSize.Width - body.Padding.Horizontal);
                if (rowWidth > 0) row.Width = rowWidth;
                // Margin removed so rows sit flush and the computed width fills the body exactly.
                row.Margin = Padding.Empty;
            }

            Panel topLine = new Panel
            {
                Dock = DockStyle.Top,
                Height = 24,
                BackColor = AppConstants.White
            };

            Label icon = new Label
            {
                Text = "🗒",
                Dock = DockStyle.Left,
                Width = 26,
                Font = new Font("Segoe UI Emoji", 10f),
                ForeColor = AppConstants.AccentBlue,
                TextAlign = ContentAlignment.MiddleLeft
            };

            Label lblDate = new Label
            {
                Text = date,
                Dock = DockStyle.Right,
                Width = 90,
                Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
                ForeColor = AppConstants.AccentGreen,
                TextAlign = ContentAlignment.MiddleRight
            };

            // The date docks right and the icon left within the 24 px top line; the note text sits
            // on its own line below.
            topLine.Controls.Add(lblDate);
            topLine.Controls.Add(icon);

            // AutoSize combined with the MaximumSize width that rewrap sets makes the label wrap
            // onto as many lines as the note needs. The auto-sized row grows in height to match.
            Label lblNote = new Label
            {
                Text = note,
                Dock = DockStyle.Top,
                AutoSize = true,
                Font = new Font("Segoe UI", 10.5f),
                ForeColor = AppConstants.TextDark,
                Margin = new Padding(0),
                Padding = new Padding(2, 2, 0, 0)
            };

            // Runs from the row's SizeChanged, from the body's SizeChanged and once directly. Each
            // size is written only when it differs, so a run that changes nothing raises no
            // further events.
            Action rewrap = () =>
            {
                if (isFlow)
                {
                    int bodyWidth = Math.Max(0, body.ClientSize.Width - body.Padding.Horizontal);
                    // Pinned through the size limits: an auto-sized row shrinks back from a set
                    // Width, which raised SizeChanged again without end.
                    if (bodyWidth > 0 && row.MinimumSize.Width != bodyWidth)
                        row.MinimumSize = row.MaximumSize = new Size(bodyWidth, 0);
                }
                // Example: a 320 px row less its 2 + 6 px horizontal padding leaves 312 px for the
                // note text.
                int innerWidth = Math.Max(0, row.ClientSize.Width - row.Padding.Horizontal);
                // Until the row has a width there is nothing to wrap to, so nothing is set.
                if (innerWidth <= 0) return;
                if (lblNote.MaximumSize.Width != innerWidth)
                    lblNote.MaximumSize = new Size(innerWidth, 0);
            };

            // A row resize re-wraps the note. A body resize, including a scrollbar appearing, also
            // re-pins the row width.
            row.SizeChanged += (_, __) => rewrap();
            // Unhooked when the row is disposed, so removed rows leave no handler on the body.
            EventHandler bodyResized = (_, __) => rewrap();
            body.SizeChanged += bodyResized;
            row.Disposed += (_, __) => body.SizeChanged -= bodyResized;

            Panel divider = new Panel
            {
                Dock = DockStyle.Top,
                Height = 1,
                BackColor = AppConstants.CardBorder,
                Margin = new Padding(0)
            };

            // Top-docked controls are laid out from the last one added to the first. The top line
            // therefore ends up at the top, the note below it and the one-pixel divider at the
            // bottom.
            row.Controls.Add(divider);
            row.Controls.Add(lblNote);
            row.Controls.Add(topLine);

            // Appended to the body's Controls, so in a flow body each new row appears below the
            // rows added before it.
            body.Controls.Add(row);
            // The direct call sets the widths at once instead of waiting for a resize event.
            rewrap();

            return row;
        }

        /// <summary>Re-reads the register and repopulates the Recently Opened card.</summary>
        private void RefreshRecentlyOpenedCard()
        {
            // Returns if the card was never built or has been disposed.
            if (recentlyOpenedBody == null || recentlyOpenedBody.IsDisposed) return;

            // Layout is suspended while rows are removed, so the flow panel does not lay itself
            // out again after each removal.
            recentlyOpenedBody.SuspendLayout();
            // Backwards removal keeps the next index valid. Each removed row is disposed, which
            // also unhooks its body resize handler.
            for (int i = recentlyOpenedBody.Controls.Count - 1; i >= 0; i--)
            {
                Control control = recentlyOpenedBody.Controls[i];
                recentlyOpenedBody.Controls.RemoveAt(i);
                control.Dispose();
            }
            recentlyOpenedBody.ResumeLayout();

            // Refills from the register, which may have gained or lost entries since the card was
            // last filled.
            PopulateRecentlyOpened();
        }

        /// <summary>
        /// Fills the Recently Opened card from the recent-judgments register — only
        /// judgements actually opened.
        /// </summary>
        private void PopulateRecentlyOpened()
        {
            // The first load calls this on an empty body. Later refreshes go through
            // RefreshRecentlyOpenedCard, which empties the body first.
            if (recentlyOpenedBody == null) return;
            try
            {
                // The card shows at most five entries; ShowAllRecentlyOpened shows the whole
                // register.
                IReadOnlyList<RecentJudgment> recent = _recentJudgments.GetRecent(5);
                // An empty register shows a two-line hint row with no click handler.
                if (recent.Count == 0)
                {
                    AddJudgmentRow(recentlyOpenedBody,
                        "No recently opened judgements yet.",
                        "Open a judgement to see it here.",
                        string.Empty);
                    return;
                }

                foreach (RecentJudgment item in recent)
                {
                    // A blank title falls back to "Judgement". The date column shows when the
                    // judgement was opened, formatted by FormatOpenedAt.
                    var row = AddJudgmentRow(recentlyOpenedBody,
                        string.IsNullOrWhiteSpace(item.Title) ? "Judgement" : item.Title,
                        item.Subtitle,
                        FormatOpenedAt(item.OpenedAt));
                    WireRecentlyOpenedClick(row, item);
                }
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(DashboardForm));
            }
        }

        /// <summary>
        /// Today's entries show a 12-hour time with an AM/PM designator, yesterday's show
        /// "Yesterday", and anything else, future dates included, shows day-month-year. The value
        /// is compared by its date part as it stands, with no time-zone conversion.
        /// </summary>
        private static string FormatOpenedAt(DateTime when)
        {
            if (when.Date == DateTime.Today) return when.ToString("hh:mm tt");
            if (when.Date == DateTime.Today.AddDays(-1)) return "Yesterday";
            return when.ToString("dd-MM-yyyy");
        }

        /// <summary>
        /// Same recursive wiring as WireLongNoteClick, used for rows on the dashboard card.
        /// </summary>
        private void WireRecentlyOpenedClick(Control control, RecentJudgment item)
        {
            control.Cursor = Cursors.Hand;
            control.Click += (_, __) => OpenRecentlyOpened(item);
            foreach (Control child in control.Controls)
                WireRecentlyOpenedClick(child, item);
        }

        /// <summary>
        /// Looks the judgement up again by id in the local index instead of keeping a stored hit.
        /// An entry with a blank id, or one whose judgement is no longer in the index, gets the
        /// not-available message.
        /// </summary>
        private void OpenRecentlyOpened(RecentJudgment item)
        {
            try
            {
                SearchHit hit = string.IsNullOrWhiteSpace(item.JudgementId)
                    ? null
                    : _searchService.FindByJudgementId(item.JudgementId);
                if (hit != null)
                {
                    OpenJudgement(hit);
                    return;
                }
                MessageBox.Show("This judgement is no longer available in the local index.",
                    "TALROMEX", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(DashboardForm));
                MessageBox.Show("Unable to open the selected judgement.",
                    "TALROMEX", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Opens the full recents register in a popup. Clicking a judgement opens it in
        /// the judgement viewer and closes the popup; "Clear All" empties the register.
        /// </summary>
        private void ShowAllRecentlyOpened()
        {
            // int.MaxValue asks the register for every entry it holds.
            IReadOnlyList<RecentJudgment> recent = _recentJudgments.GetRecent(int.MaxValue);

            using Form dlg = new Form
            {
                Text = "Recently Opened Judgments",
                StartPosition = FormStartPosition.CenterParent,
                FormBorderStyle = FormBorderStyle.Sizable,
                MinimizeBox = false,
                MaximizeBox = true,
                Size = new Size(640, 620),
                MinimumSize = new Size(460, 360),
                BackColor = AppConstants.White
            };

            // Dark 48 px title bar with the count in the title and the Clear All button docked at
            // its right.
            Panel titleBar = new Panel { Dock = DockStyle.Top, Height = 48, BackColor = AppConstants.SidebarDark };
            Label lblTitle = new Label
            {
                Text = recent.Count == 0 ? "  Recently Opened Judgments" : $"  Recently Opened Judgments  ({recent.Count})",
                Dock = DockStyle.Fill,
                ForeColor = AppConstants.White,
                Font = new Font("Segoe UI", 12f, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(12, 0, 0, 0)
            };
            // Disabled when the register is empty, so there is nothing to confirm or clear.
            Button btnClearAll = new Button
            {
                Text = "🗑  Clear All",
                Dock = DockStyle.Right,
                Width = 120,
                FlatStyle = FlatStyle.Flat,
                BackColor = AppConstants.AccentRed,
                ForeColor = AppConstants.White,
                Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
                Cursor = Cursors.Hand,
                Enabled = recent.Count > 0
            };
            btnClearAll.FlatAppearance.BorderSize = 0;
            // Asks for confirmation with No as the default button. On Yes it empties the register,
            // rebuilds the dashboard card and closes the popup. The popup also closes when
            // clearing throws, after the error is logged.
            btnClearAll.Click += (_, _) =>
            {
                var ask = MessageBox.Show(
                    "Clear all recently opened judgements?\n\nThis cannot be undone.",
                    "Clear History",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button2);
                if (ask != DialogResult.Yes) return;
                try
                {
                    _recentJudgments.Clear();
                    // Without this the dashboard card would keep listing entries the register no
                    // longer holds.
                    RefreshRecentlyOpenedCard();
                }
                catch (Exception ex)
                {
                    _logger.Log(ex, nameof(DashboardForm));
                }
                dlg.Close();
            };
            titleBar.Controls.Add(lblTitle);
            titleBar.Controls.Add(btnClearAll);

            // The list's 14 px left and right padding makes each row 28 px narrower than the
            // list's client width.
            FlowLayoutPanel list = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                AutoScroll = true,
                BackColor = AppConstants.White,
                Padding = new Padding(14, 8, 14, 8)
            };

            if (recent.Count == 0)
            {
                AddJudgmentRow(list,
                    "No recently opened judgements yet.",
                    "Open a judgement to see it here.",
                    string.Empty);
            }
            else
            {
                foreach (RecentJudgment item in recent)
                {
                    var row = AddJudgmentRow(list,
                        string.IsNullOrWhiteSpace(item.Title) ? "Judgement" : item.Title,
                        item.Subtitle,
                        FormatOpenedAt(item.OpenedAt));
                    // Uses the three-argument overload, which also closes this popup before
                    // opening the judgement.
                    WireRecentlyOpenedClick(row, item, dlg);
                }
            }

            // The title bar is added after the list so it docks to the top first and the list
            // fills what is left.
            dlg.Controls.Add(list);
            dlg.Controls.Add(titleBar);
            // Shown modally; the using declaration disposes the popup when this method returns.
            dlg.ShowDialog(this);
        }

        /// <summary>
        /// Closes the popup first, then opens the judgement in the dashboard's content area.
        /// </summary>
        private void WireRecentlyOpenedClick(Control control, RecentJudgment item, Form popup)
        {
            control.Cursor = Cursors.Hand;
            control.Click += (_, __) => { popup.Close(); OpenRecentlyOpened(item); };
            foreach (Control child in control.Controls)
                WireRecentlyOpenedClick(child, item, popup);
        }

        /// <summary>
        /// Wires a result row in the judgements card so that clicking anywhere
        /// on it opens the full judgement in the viewer.
        /// </summary>
        private void MakeJudgmentRowClickable(Control row, SearchHit hit)
        {
            // The hit is also stored in the row's Tag, alongside the click handlers.
            row.Tag = hit;
            WireJudgmentClick(row, hit);
        }

        /// <summary>
        /// Recursive, because a click on a child control is not raised on the row itself.
        /// </summary>
        private void WireJudgmentClick(Control control, SearchHit hit)
        {
            control.Cursor = Cursors.Hand;
            control.Click += (_, __) => OpenJudgement(hit);
            foreach (Control child in control.Controls)
                WireJudgmentClick(child, hit);
        }

        /// <summary>
        /// Opens the given search hit in the judgement viewer, embedded in the
        /// content area exactly like the Free Text Search module.
        /// </summary>
        private void OpenJudgement(SearchHit hit)
        {
            // The results form is resolved only when EmbedChild runs the factory. The "Free Text
            // Search" title keeps that sidebar item highlighted while the judgement is shown.
            EmbedChild(() =>
            {
                var form = _services.GetRequiredService<SearchResultsForm>();
                form.ShowJudgement(hit);
                return form;
            }, "Free Text Search");
        }

        /// <summary>
        /// Builds the row title from the applicant and respondent names, falling
        /// back to the case topic.
        /// </summary>
        private static string BuildJudgmentTitle(SearchHit hit)
        {
            // Example: applicant "A" and respondent "B" give "A vs. B". With only one name, that
            // name is used alone. With neither, the case topic is used, and with no topic either,
            // "Untitled judgement".
            string applicant = Pick(hit, ApplicantFields);
            string respondent = Pick(hit, RespondentFields);

            if (applicant.Length > 0 && respondent.Length > 0) return applicant + " vs. " + respondent;
            if (applicant.Length > 0) return applicant;
            if (respondent.Length > 0) return respondent;

            string topic = Pick(hit, CaseTopicFields);
            return topic.Length > 0 ? topic : "Untitled judgement";
        }

        /// <summary>
        /// Example: number "N" and court "C" give "N  ·  C". With one part missing the other is
        /// returned alone; with both missing the subtitle is an empty string.
        /// </summary>
        private static string BuildJudgmentSubtitle(SearchHit hit)
        {
            string number = Pick(hit, CaseNumberFields);
            string court = Pick(hit, CourtFields);

            if (number.Length > 0 && court.Length > 0) return number + "  ·  " + court;
            return number.Length > 0 ? number : court;
        }

        /// <summary>
        /// Normalises a stored case date to dd-MM-yyyy. A yyyy-MM-dd value is rewritten day first.
        /// A value that fits no format and does not parse in the current culture comes back trimmed
        /// but otherwise unchanged, and a blank value gives an empty string.
        /// </summary>
        private static string FormatJudgmentDate(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return string.Empty;

            string[] formats =
            {
                "dd-MM-yyyy", "dd/MM/yyyy", "yyyy-MM-dd",
                "dd-MM-yyyy HH:mm:ss", "yyyy-MM-dd HH:mm:ss"
            };

            if (DateTime.TryParseExact(
                    value.Trim(),
                    formats,
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out DateTime date) ||
                DateTime.TryParse(value, out date))
            {
                return date.ToString("dd-MM-yyyy");
            }

            return value.Trim();
        }

        /// <summary>
        /// Returns the trimmed value of the first candidate field that is not blank and is not the
        /// text "System.Byte[]", which is what a byte array's ToString yields. Returns an empty
        /// string when no field qualifies, never null.
        /// </summary>
        private static string Pick(SearchHit hit, IEnumerable<string> candidates)
        {
            foreach (string field in candidates)
            {
                string v = hit.Get(field);
                if (!string.IsNullOrWhiteSpace(v) && v != "System.Byte[]")
                    return v.Trim();
            }
            return string.Empty;
        }

        private void ContentPanel_Resize(object sender, EventArgs e)
        {
            // Keeps the hand-positioned grid in step with the content panel's size.
            UpdateDashboardLayoutBounds();
        }

        /// <summary>
        /// The grid is positioned by hand inside the content padding instead of being docked. Its
        /// width follows the content area, and its height never goes below 760 px. Example: a 1000
        /// × 700 client area with 12 px padding all round gives a 976 × 760 grid at (12, 12).
        /// </summary>
        private void UpdateDashboardLayoutBounds()
        {
            // Returns when either control is disposed, since resize events can still arrive while
            // the form is being torn down.
            if (content.IsDisposed || dashboardLayout.IsDisposed) return;

            int outerWidth = Math.Max(0, content.ClientSize.Width - content.Padding.Horizontal);
            int outerHeight = Math.Max(760, content.ClientSize.Height - content.Padding.Vertical);
            dashboardLayout.SetBounds(
                content.Padding.Left,
                content.Padding.Top,
                outerWidth,
                outerHeight);
        }

        /// <summary>
        /// Fires once a second and refreshes the sidebar clock.
        /// </summary>
        private void ClockTimer_Tick(object sender, EventArgs e) => UpdateClock();

        /// <summary>
        /// Writes the date as weekday, day, month name and year, and the time on a 12-hour clock
        /// with seconds and an AM/PM designator, both in the current culture.
        /// </summary>
        private void UpdateClock()
        {
            var now = DateTime.Now;
            lblSidebarDate.Text = now.ToString("dddd, dd MMMM yyyy");
            lblSidebarTime.Text = now.ToString("hh:mm:ss tt");
        }

        /// <summary>
        /// Draws the status ring from _caseStatus: a grey full ring, one coloured arc for each
        /// status that has cases, and the total in the centre.
        /// </summary>
        private void DonutPanel_Paint(object sender, PaintEventArgs e)
        {
            var g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            // The diameter leaves 16 px on each side and is capped at 170. Example: a 200 × 250
            // panel gives min(168, 218) = 168.
            int size = Math.Min(donutPanel.Width - 32, donutPanel.Height - 32);
            size = Math.Min(size, 170);
            // Nothing is drawn when the panel is too small to hold any ring.
            if (size <= 0) return;

            RectangleF bounds = new RectangleF(
                (donutPanel.Width - size) / 2f,
                (donutPanel.Height - size) / 2f,
                size, size);
            // The ring is 16 % of the diameter thick. A pen is centred on its path, so the ellipse
            // is inset by half that thickness to keep the stroke inside bounds. At 168 px the ring
            // is about 26.9 px thick.
            float ring = size * 0.16f;
            RectangleF ringBounds = new RectangleF(
                bounds.X + ring / 2f, bounds.Y + ring / 2f,
                bounds.Width - ring, bounds.Height - ring);

            // Background ring
            using (Pen bgPen = new Pen(Color.FromArgb(236, 239, 244), ring))
                g.DrawEllipse(bgPen, ringBounds);

            // The sum of the counts LoadCaseStatus stored, which covers only the six listed
            // statuses.
            int total = _caseStatus.Sum(s => s.Count);
            if (total > 0)
            {
                // Starts at −90 degrees, the top of the circle, and runs clockwise.
                float startAngle = -90f;
                foreach (var segment in _caseStatus)
                {
                    // A status with no cases draws nothing and takes no angle.
                    if (segment.Count <= 0) continue;
                    // Example: counts of 2, 1 and 1 give sweeps of 180, 90 and 90 degrees, ending
                    // back at the top.
                    float sweep = 360f * segment.Count / total;
                    using (Pen pen = new Pen(segment.Color, ring)
                    {
                        StartCap = System.Drawing.Drawing2D.LineCap.Flat,
                        EndCap = System.Drawing.Drawing2D.LineCap.Flat
                    })
                    {
                        // Each sweep is capped at 359.9 degrees. Only a status that holds every
                        // case reaches that cap.
                        g.DrawArc(pen, ringBounds, startAngle, Math.Min(sweep, 359.9f));
                        startAngle += sweep;
                    }
                }
            }

            using (var totalFont = new Font("Segoe UI", 18f, FontStyle.Bold))
            using (var captionFont = new Font("Segoe UI", 8f))
            using (var totalBrush = new SolidBrush(AppConstants.TextDark))
            using (var captionBrush = new SolidBrush(AppConstants.TextMuted))
            using (var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                // The total sits just above the centre and the caption just below it, both centred
                // horizontally within the ring bounds. With no cases the total reads 0.
                float centerY = bounds.Y + bounds.Height / 2f;
                g.DrawString(total.ToString(), totalFont, totalBrush,
                    new RectangleF(bounds.X, centerY - 20, bounds.Width, 24), sf);
                g.DrawString("Total Cases", captionFont, captionBrush,
                    new RectangleF(bounds.X, centerY + 5, bounds.Width, 16), sf);
            }
        }

        // ---------------------------------------------------------------
        // SIDEBAR MENU
        // ---------------------------------------------------------------
        private void MenuItem_Click(object sender, EventArgs e)
        {
            // Works whether the click lands on the panel or on a child label,
            // and keeps the menu item highlighted while it's active.
            string name = (sender as Control)?.Tag as string;
            // Controls without a string Tag are ignored.
            if (name == null) return;

            // FindMenuPanel climbs from a clicked label to its item panel, so the whole item is
            // highlighted before navigating.
            SelectMenuItem(FindMenuPanel(sender as Control));
            Navigate(name);
        }

        /// <summary>
        /// Maps a navigation name to a module. Several aliases lead to the same module because the
        /// sidebar, the top bar and card links use different names. A name with no case here falls
        /// through to OpenModule.
        /// </summary>
        private void Navigate(string name)
        {
            switch (name)
            {
                case "Dashboard":
                    ShowDashboardHome();
                    break;
                case "Free Text Search":
                    OpenFreeTextSearch();
                    break;
                case "Advanced Search":
                    OpenAdvancedSearch();
                    break;
                case "Citation Search":
                case "Citation Finder":
                    OpenCitationSearch();
                    break;
                case "Act & Section Search":
                case "Act and Section Search":
                    OpenActSectionSearch();
                    break;
                case "My Cases":
                    OpenMyCases();
                    break;
                case "New Case":
                    OpenAddCase();
                    break;
                // Opens the full register as a modal popup instead of embedding a form.
                case "Recently Opened Judgments":
                    ShowAllRecentlyOpened();
                    break;
                // The list includes the Tags of the judgements card links, so "View All" on that
                // card opens the same list as the Bookmarks menu item.
                case "Bookmarks":
                case "Bookmarked Judgments":
                case "Recent Judgments / Orders":
                case "Judgments":
                case "Search Judgments":
                    OpenRecentJudgments();
                    break;
                case "Case Diary":
                    OpenCaseDiary();
                    break;
                // The calendar names open the case diary form under the "Hearings / Calendar"
                // title.
                case "Hearings / Calendar":
                case "Calendar":
                case "Add Hearing":
                    OpenHearingsCalendar();
                    break;
                case "Clients":
                case "Client Manager":
                    OpenClients();
                    break;
                case "Documents":
                    OpenDocuments();
                    break;
                case "Drafts & Templates":
                case "Draft Document":
                    OpenDrafts();
                    break;
                case "Notices":
                    OpenNotices();
                    break;
                case "Tasks":
                case "Task Manager":
                case "Tasks & Reminders":
                    OpenTasks();
                    break;
                case "Fees & Billing":
                case "Billing":
                    OpenFeesBilling();
                    break;
                case "Update Record":
                    OpenUpdateRecord();
                    break;
                case "Update App":
                    OpenAppUpdate();
                    break;
                // Help is shown modally and disposed when it closes, instead of being embedded.
                case "Help":
                    using (HelpForm helpForm = new HelpForm())
                    {
                        helpForm.ShowDialog(this);
                    }
                    break;
                default:
                    // Names built in this form with no case above, such as "Legal Research",
                    // "Notifications" and "Recycle Bin", reach OpenModule through here.
                    OpenModule(name);
                    break;
            }
        }

        /// <summary>
        /// Opens any module not wired explicitly above (the remaining sidebar
        /// entries and quick actions) from the shared module catalog.
        /// </summary>
        private void OpenModule(string name)
        {
            // A name the catalog does not know shows the future-release message instead of an
            // empty module.
            if (!ModuleCatalog.TryGet(name, out var descriptor))
            {
                ShowPlaceholder(name);
                return;
            }

            // The descriptor's title is passed on, for menu highlighting and for the failure
            // message.
            EmbedChild(() => new ModuleForm(descriptor), descriptor.Title);
        }

        // Note: the forms below are created only when their content is
        // actually shown, never eagerly.

        private void OpenFreeTextSearch() => EmbedChild(() =>
        {
            var form = _services.GetRequiredService<FreeTextSearchForm>();
            // When the search form asks for results, OpenSearchResults swaps it for the results
            // form.
            form.ResultsRequested += OpenSearchResults;
            return form;
        }, "Free Text Search");

        /// <summary>
        /// Replaces the embedded search form with the results list for the
        /// given term and search scope.
        /// </summary>
        private void OpenSearchResults(string term, bool searchHeadnote) => BeginInvoke(new Action(() =>
        {
            // Deferred through BeginInvoke, so the form that raised the request, which EmbedChild
            // disposes, is not torn down while its own event is still being handled.
            EmbedChild(() =>
            {
                var form = _services.GetRequiredService<SearchResultsForm>();
                form.Search(term, searchHeadnote);
                return form;
            }, "Free Text Search");
        }));

        /// <summary>
        /// Same pattern as free text search: the form's SearchRequested event swaps in the results
        /// form.
        /// </summary>
        private void OpenAdvancedSearch() => EmbedChild(() =>
        {
            var form = _services.GetRequiredService<AdvancedSearchForm>();
            form.SearchRequested += OpenAdvancedResults;
            return form;
        }, "Advanced Search");

        private void OpenAdvancedResults(AdvancedSearchCriteria criteria) => BeginInvoke(new Action(() =>
        {
            EmbedChild(() =>
            {
                var form = _services.GetRequiredService<SearchResultsForm>();
                // Describe supplies the text shown with the results for these criteria.
                form.ShowAdvanced(criteria, criteria.Describe());
                return form;
            }, "Advanced Search");
        }));

        /// <summary>
        /// A citation picked in this form opens its linked judgement through OpenCitationJudgement.
        /// </summary>
        private void OpenCitationSearch() => EmbedChild(() =>
        {
            var form = _services.GetRequiredService<CitationSearchForm>();
            form.OpenJudgementRequested += OpenCitationJudgement;
            return form;
        }, "Citation Search");

        private void OpenActSectionSearch() => EmbedChild(() =>
        {
            var form = _services.GetRequiredService<ActSectionSearchForm>();
            form.SearchRequested += OpenActSectionResults;
            return form;
        }, "Act & Section Search");

        /// <summary>
        /// The act-and-section form supplies both the criteria and the description shown with the
        /// results.
        /// </summary>
        private void OpenActSectionResults(AdvancedSearchCriteria criteria, string description) =>
            BeginInvoke(new Action(() =>
            {
                EmbedChild(() =>
                {
                    var form = _services.GetRequiredService<SearchResultsForm>();
                    form.ShowAdvanced(criteria, description);
                    return form;
                }, "Act & Section Search");
            }));

        /// <summary>
        /// Deferred for the same reason as OpenSearchResults. A citation whose judgement id is not
        /// in the index shows its reference in a message and opens nothing.
        /// </summary>
        private void OpenCitationJudgement(CitationRecord citation) => BeginInvoke(new Action(() =>
        {
            SearchHit hit = _searchService.FindByJudgementId(citation.JudgementId);
            if (hit == null)
            {
                MessageBox.Show(
                    $"The judgement linked to citation \"{citation.Reference}\" was not found in the judgement index.",
                    "Citation Search",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }
            OpenJudgement(hit);
        }));

        /// <summary>
        /// These modules are resolved from the container and embedded as they are; they have no
        /// events to wire.
        /// </summary>
        private void OpenDrafts() => EmbedChild(() => _services.GetRequiredService<DraftsTemplatesForm>(), "Drafts & Templates");
        private void OpenNotices() => EmbedChild(() => _services.GetRequiredService<NoticesForm>(), "Notices");
        private void OpenTasks() => EmbedChild(() => _services.GetRequiredService<TasksForm>(), "Tasks");

        private void OpenFeesBilling() => EmbedChild(() => _services.GetRequiredService<FeesBillingForm>(), "Fees & Billing");

        private void OpenMyCases() => EmbedChild(() => _services.GetRequiredService<MyCasesForm>(), "My Cases");
        private void OpenCaseDiary() => EmbedChild(() => _services.GetRequiredService<CaseDiaryForm>(), "Case Diary");

        /// <summary>
        /// Opens the same form type as Case Diary, under the calendar title.
        /// </summary>
        private void OpenHearingsCalendar() => EmbedChild(() => _services.GetRequiredService<CaseDiaryForm>(), "Hearings / Calendar");

        private void OpenClients() => EmbedChild(() => _services.GetRequiredService<ClientsForm>(), "Clients");

        private void OpenDocuments() => EmbedChild(() => _services.GetRequiredService<DocumentsForm>(), "Documents");

        private void OpenRecentJudgments() => EmbedChild(() =>
        {
            var form = _services.GetRequiredService<RecentJudgmentsForm>();
            // A judgement picked from the list is opened in the viewer through
            // OpenJudgementFromList.
            form.JudgementSelected += OpenJudgementFromList;
            return form;
        }, "Bookmarks");

        /// <summary>
        /// Deferred so the list form that raised the event is not disposed by EmbedChild while its
        /// handler is still running.
        /// </summary>
        private void OpenJudgementFromList(SearchHit hit) => BeginInvoke(new Action(() => OpenJudgement(hit)));

        /// <summary>
        /// The title "Add Case" matches no sidebar item, so the current highlight stays as it is.
        /// </summary>
        private void OpenAddCase() => EmbedChild(() => _services.GetRequiredService<AddCaseForm>(), "Add Case");

        /// <summary>
        /// Collects three status lines on the UI thread before the dialog opens: the registered
        /// user, the newest local data date and the server's last-modified date. Each getter
        /// returns a message instead of throwing, so the dialog still opens when the server cannot
        /// be reached. When the dialog returns OK, the updates chosen in it run.
        /// </summary>
        private void OpenUpdateRecord()
        {
            try
            {
                var fields = new[]
                {
                    new RecordField("user", "User", GetRegisteredUserStatus(), false, false, true),
                    new RecordField("local", "Local Latest Data", GetLocalLatestDataDate(), false, false, true),
                    new RecordField("server", "Server Last Modified", GetServerLatestModified(), false, false, true)
                };

                // The using declaration disposes the dialog after its choices have been read.
                using var dialog = new UpdateRecordForm("Update Record", fields, true, "Update");
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // Each flag says whether the user chose that part of the update in the dialog.
                    RunSelectedIndexUpdates(
                        dialog.UpdateJudgement,
                        dialog.UpdateCitation,
                        dialog.UpdateActs);
                }
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(DashboardForm));
                MessageBox.Show("Unable to open Update Record.", "TALROMEX", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void OpenAppUpdate()
        {
            try
            {
                // Resolved from the container, shown modally and disposed when this block ends.
                using var dialog = _services.GetRequiredService<AppUpdateForm>();
                dialog.ShowDialog(this);
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(DashboardForm));
                MessageBox.Show("Unable to open the application updater.", "TALROMEX", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Runs the chosen index updates one after another inside a modal progress dialog. The
        /// dialog hands each update its progress reporter and cancellation token, and the outcome
        /// is reported by DialogResult.
        /// </summary>
        private void RunSelectedIndexUpdates(bool judgement, bool citation, bool acts)
        {
            using var dialog = new ProgressDialog(
                "Updating Records",
                (progress, token) =>
                {
                    // The counts returned by the chosen updates are summed. Example: 120
                    // judgements and 15 citations give 135.
                    int indexed = 0;
                    if (judgement)
                        indexed += _indexService.UpdateCaseIndexFromMySql(progress, token);
                    if (citation)
                        indexed += _indexService.UpdateCitationIndexFromMySql(progress, token);
                    if (acts)
                        indexed += _indexService.UpdateActsIndexFromMySql(progress, token);
                    return indexed;
                });

            DialogResult result = dialog.ShowDialog(this);

            switch (result)
            {
                case DialogResult.OK:
                    MessageBox.Show(
                        dialog.ResultCount == 0
                            ? "No new records were found."
                            : $"Indexed {dialog.ResultCount:N0} record(s) into the local search index.",
                        "TALROMEX",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);

                    // Only a judgement update reloads the judgements and law points cards.
                    // Citation and acts updates leave the dashboard as it is.
                    if (judgement)
                    {
                        PopulateRecentJudgments();
                        PopulateLongNotes();
                    }
                    break;

                case DialogResult.Abort:
                    // An Abort without an Error shows nothing.
                    if (dialog.Error != null)
                    {
                        _logger.Log(dialog.Error, nameof(DashboardForm));
                        MessageBox.Show(
                            "Unable to update records.\n\n" + dialog.Error.Message,
                            "TALROMEX",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    }
                    break;

                case DialogResult.Cancel:
                    MessageBox.Show("Update was cancelled.", "TALROMEX", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    break;
            }
        }

        /// <summary>
        /// Turns the server's registration record for this machine into one line: the client name,
        /// else the agent name, else "Registered.". It also reports a blank machine id or a missing
        /// record. Any exception from either lookup becomes "Unable to reach server.".
        /// </summary>
        private string GetRegisteredUserStatus()
        {
            try
            {
                string machineId = ApplicationSession.MachineId ?? _machineService.GetMachineId();
                if (string.IsNullOrWhiteSpace(machineId))
                    return "Machine ID unavailable.";

                RegistrationKeyRecord record = _registrationKeyRepository.GetByMachineId(machineId);
                if (record == null)
                    return "Not registered.";

                string name = !string.IsNullOrWhiteSpace(record.ClientName)
                    ? record.ClientName
                    : record.AgentName;
                return string.IsNullOrWhiteSpace(name) ? "Registered." : name;
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(DashboardForm));
                return "Unable to reach server.";
            }
        }

        private string GetLocalLatestDataDate()
        {
            try
            {
                // Prefers the time stored by the last index sync and falls back to the newest
                // modified date in the index. When neither exists, whether the index is present
                // decides the message.
                DateTime? latest = CaseIndexSyncState.Read() ?? _searchService.GetMaxCaseModifiedDate();
                if (latest.HasValue)
                    return latest.Value.ToString("dd-MM-yyyy hh:mm:ss tt");

                return _searchService.IndexExists
                    ? "No data in local index."
                    : "No local index found.";
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(DashboardForm));
                return "Unable to read local index.";
            }
        }

        private string GetServerLatestModified()
        {
            try
            {
                DateTime? latest = _caseMySqlRepository.GetLatestModifiedDate();
                // Null from the server means it has no case records; an exception becomes the
                // unreachable message.
                return latest.HasValue
                    ? latest.Value.ToString("dd-MM-yyyy hh:mm:ss tt")
                    : "No records found.";
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(DashboardForm));
                return "Unable to reach server.";
            }
        }

        /// <summary>
        /// Puts one module form in the content area. The factory runs before the current child is
        /// closed, so if building the new form throws, the old child is not removed. The child
        /// becomes a borderless, non-top-level form docked to fill, and its FormClosed event brings
        /// the grid back when it closes.
        /// </summary>
        private void EmbedChild(Func<Form> factory, string title)
        {
            try
            {
                var child = factory();
                CloseEmbeddedChild();

                // Keeps the sidebar highlight in step with the module, even when it was opened
                // from a button, a link or a row. A title with no matching menu item leaves the
                // highlight unchanged.
                SelectMenuItemByName(title);

                // The grid is hidden rather than removed, so ShowDashboardHome and
                // EmbeddedChild_Closed can show it again as it was.
                dashboardLayout.Visible = false;
                // TopLevel must be false before a Form can be added to another control's Controls
                // collection.
                child.TopLevel = false;
                child.FormBorderStyle = FormBorderStyle.None;
                // MinimumSize is cleared so the child can shrink to whatever space the content
                // area gives it.
                child.MinimumSize = Size.Empty;
                child.Dock = DockStyle.Fill;
                child.FormClosed += EmbeddedChild_Closed;
                _embeddedChild = child;
                content.Controls.Add(child);
                // Brought to the front so it sits above the hidden grid in the content panel's
                // z-order.
                child.BringToFront();
                child.Show();
            }
            catch (Exception ex)
            {
                _logger.Log(ex, nameof(DashboardForm));
                // On failure the grid is made visible so the content area is not left blank.
                dashboardLayout.Visible = true;
                MessageBox.Show(
                    $"Unable to open {title}.",
                    "TALROMEX",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        private void EmbeddedChild_Closed(object sender, FormClosedEventArgs e)
        {
            // Acts only for the current child; a form closed after being replaced is ignored. The
            // grid comes back and the recently opened card is rebuilt, since the closed module may
            // have opened judgements.
            if (sender is Form child && ReferenceEquals(child, _embeddedChild))
            {
                content.Controls.Remove(child);
                _embeddedChild = null;
                dashboardLayout.Visible = true;
                RefreshRecentlyOpenedCard();
            }
        }

        /// <summary>
        /// Clears the field and detaches the handler before disposing the child, so
        /// EmbeddedChild_Closed takes no part in this teardown. It neither shows the grid nor
        /// refreshes the card, and the caller decides what comes next.
        /// </summary>
        private void CloseEmbeddedChild()
        {
            if (_embeddedChild == null) return;

            Form child = _embeddedChild;
            _embeddedChild = null;
            child.FormClosed -= EmbeddedChild_Closed;
            content.Controls.Remove(child);
            child.Dispose();
        }

        /// <summary>
        /// Returns from any module to the grid and refreshes the two cards fed by local data: case
        /// counts and recently opened. The judgements and law points cards are not reloaded here.
        /// </summary>
        private void ShowDashboardHome()
        {
            CloseEmbeddedChild();
            dashboardLayout.Visible = true;
            LoadCaseStatus();
            RefreshRecentlyOpenedCard();
        }

        /// <summary>
        /// Finds the sidebar item whose Tag equals the name exactly and selects the first match. No
        /// match changes nothing.
        /// </summary>
        private void SelectMenuItemByName(string name)
        {
            foreach (Control c in menuFlow.Controls)
            {
                if (c is Panel p && p.Tag as string == name)
                {
                    SelectMenuItem(p);
                    return;
                }
            }
        }

        /// <summary>
        /// Walks up the parent chain until it reaches a direct child of menuFlow. A null control, a
        /// control outside the menu, or an ancestor that is not a Panel all give null.
        /// </summary>
        private Panel FindMenuPanel(Control c)
        {
            Control cur = c;
            while (cur != null && cur.Parent != menuFlow) cur = cur.Parent;
            return cur as Panel;
        }

        /// <summary>Marks a menu item as the active navigation item.</summary>
        private void SelectMenuItem(Panel item)
        {
            // A null item, such as a control outside the menu, is ignored.
            if (item == null) return;
            // The old item gets the plain style before the switch, so only one item looks selected
            // at a time.
            if (_selectedMenuItem != null) StyleMenuItem(_selectedMenuItem, false);
            _selectedMenuItem = item;
            StyleMenuItem(item, true);
        }

        /// <summary>
        /// Sets the panel to the selected or plain sidebar colour, gives every child the same
        /// background and white text, and makes label text bold only when selected.
        /// </summary>
        private static void StyleMenuItem(Panel item, bool selected)
        {
            item.BackColor = selected ? AppConstants.SidebarSelected : AppConstants.SidebarDark;
            foreach (Control c in item.Controls)
            {
                // The labels carry the hover colour once hovered, so they take the panel's again.
                c.BackColor = item.BackColor;
                c.ForeColor = AppConstants.White;
                if (c is Label lbl)
                {
                    // Each label owns its font, so the one it replaces is disposed.
                    Font old = lbl.Font;
                    // The new Font is built from the old one with the chosen style, keeping its
                    // family and size.
                    lbl.Font = new Font(old, selected ? FontStyle.Bold : FontStyle.Regular);
                    old.Dispose();
                }
            }
        }

        /// <summary>
        /// Hover only recolours items that are not selected, so the selected highlight survives the
        /// pointer passing over it.
        /// </summary>
        private void MenuItem_MouseEnter(object sender, EventArgs e)
        {
            Panel p = FindMenuPanel(sender as Control);
            if (p == null || p == _selectedMenuItem) return;
            p.BackColor = AppConstants.SidebarHover;
            foreach (Control c in p.Controls) c.BackColor = AppConstants.SidebarHover;
        }

        /// <summary>
        /// Restores the plain colour; the selected item is skipped for the same reason.
        /// </summary>
        private void MenuItem_MouseLeave(object sender, EventArgs e)
        {
            Panel p = FindMenuPanel(sender as Control);
            if (p == null || p == _selectedMenuItem) return;
            p.BackColor = AppConstants.SidebarDark;
            foreach (Control c in p.Controls) c.BackColor = AppConstants.SidebarDark;
        }

        /// <summary>
        /// Takes the navigation name from the Tag, falling back to the visible Text when the Tag is
        /// not a string. Blank names are ignored, and the name is trimmed before Navigate.
        /// </summary>
        private void FeatureClick(object sender, EventArgs e)
        {
            // top-bar buttons and card links
            string feature = (sender as Control)?.Tag as string
                          ?? (sender as Control)?.Text;
            if (string.IsNullOrWhiteSpace(feature)) return;
            Navigate(feature.Trim());
        }

        private void ShowPlaceholder(string feature)
        {
            // Shown for names that neither Navigate nor the module catalog recognises.
            MessageBox.Show(feature + " module will be available in a future release.",
                "TALROMEX", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// components owns clockTimer, so disposing it stops and releases the timer along with the
        /// form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Created in InitializeComponent; it owns the clock timer.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Builds the whole window in code. The content, top bar and footer are built before the
        /// sidebar, and BuildSidebar creates menuFlow before adding items to it. The timer is
        /// created here but only started in DashboardForm_Load.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();

            this.clockTimer = new System.Windows.Forms.Timer(this.components) { Interval = 1000 };
            this.clockTimer.Tick += new System.EventHandler(this.ClockTimer_Tick);

            this.SuspendLayout();

            // Content built first so it docks below the top bar.
            Panel contentHost = new Panel { Dock = DockStyle.Fill, BackColor = AppConstants.ContentBg };
            BuildContent(out this.content);
            BuildTopBar(out this.topBar);
            BuildFooter(out this.footer);
            contentHost.Controls.Add(this.content);
            contentHost.Controls.Add(this.footer);
            contentHost.Controls.Add(this.topBar);

            BuildSidebar(out this.sidebar);
            // Fill first, then Left — keeps docking order predictable.
            this.Controls.Add(contentHost);
            this.Controls.Add(this.sidebar);

            // Form
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = AppConstants.ContentBg;
            this.Text = "TALROMEX Advocate Dashboard";
            this.WindowState = FormWindowState.Maximized;
            this.MinimumSize = new Size(1200, 740);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.DashboardForm_Load);

            this.ResumeLayout(true);
        }

        // ---------------------------------------------------------------
        // SIDEBAR
        // ---------------------------------------------------------------
        private void BuildSidebar(out Panel panel)
        {
            // 248 px wide: each 232 px menu item plus its 8 px left and right margins fills it
            // exactly.
            panel = new Panel
            {
                Dock = DockStyle.Left,
                Width = 248,
                BackColor = AppConstants.SidebarDark
            };

            // --- App logo/header ---
            Panel logoArea = new Panel
            {
                Dock = DockStyle.Top,
                Height = 96,
                BackColor = AppConstants.SidebarDarker
            };

            // The glyph docks to the left of the header, and the text area fills the rest.
            Label lblIcon = new Label
            {
                Text = "⚖",
                ForeColor = AppConstants.Gold,
                Font = new Font("Segoe UI Emoji", 26f),
                AutoSize = false,
                Width = 56,
                Dock = DockStyle.Left,
                TextAlign = ContentAlignment.MiddleCenter
            };

            Panel textArea = new Panel { Dock = DockStyle.Fill, BackColor = Color.Transparent };
            Label lblTitle = new Label
            {
                Text = "TALROMEX",
                ForeColor = AppConstants.Gold,
                Font = new Font("Segoe UI", 17f, FontStyle.Bold),
                AutoSize = false,
                Dock = DockStyle.Top,
                Height = 34,
                TextAlign = ContentAlignment.BottomLeft
            };
            Label lblSubtitle = new Label
            {
                Text = "Advocate Dashboard",
                ForeColor = AppConstants.White,
                Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
                AutoSize = false,
                Dock = DockStyle.Top,
                Height = 20,
                TextAlign = ContentAlignment.MiddleLeft
            };
            Label lblSubline = new Label
            {
                Text = "Bombay High Court Cases Online",
                ForeColor = AppConstants.SidebarText,
                Font = new Font("Segoe UI", 7.5f),
                AutoSize = false,
                Dock = DockStyle.Top,
                Height = 18,
                TextAlign = ContentAlignment.MiddleLeft
            };

            // The top-docked labels are added bottom-first, so the title lands above the subtitle
            // and the subline. The 22 px top padding pushes the block down inside the 96 px
            // header.
            textArea.Controls.Add(lblSubline);
            textArea.Controls.Add(lblSubtitle);
            textArea.Controls.Add(lblTitle);
            textArea.Padding = new Padding(0, 22, 0, 0);
            logoArea.Controls.Add(textArea);
            logoArea.Controls.Add(lblIcon);

            // --- Footer: current date/time ---
            Panel footer = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 70,
                BackColor = AppConstants.SidebarDarker,
                Padding = new Padding(16, 10, 12, 10)
            };

            // Its initial text is overwritten by UpdateClock in DashboardForm_Load, before the
            // form is first shown.
            lblSidebarTime = new Label
            {
                Dock = DockStyle.Bottom,
                Height = 24,
                ForeColor = AppConstants.Gold,
                Font = new Font("Segoe UI", 12f, FontStyle.Bold),
                Text = "12:51:20 PM"
            };
            lblSidebarDate = new Label
            {
                Dock = DockStyle.Bottom,
                Height = 18,
                ForeColor = AppConstants.SidebarText,
                Font = new Font("Segoe UI", 8.5f),
                Text = "Today's Date"
            };
            Label lblDateCaption = new Label
            {
                Dock = DockStyle.Top,
                Height = 16,
                ForeColor = AppConstants.SidebarText,
                Font = new Font("Segoe UI", 7.5f, FontStyle.Bold),
                Text = "TODAY'S DATE"
            };

            // With the caption docked to the top and both other labels docked to the bottom, the
            // time sits above the date at the foot of the panel.
            footer.Controls.Add(lblSidebarTime);
            footer.Controls.Add(lblSidebarDate);
            footer.Controls.Add(lblDateCaption);

            // --- Menu items (scrollable if they don't fit) ---
            menuFlow = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                AutoScroll = true,
                BackColor = AppConstants.SidebarDark,
                Padding = new Padding(0, 8, 0, 8)
            };

            // Each item's text is also its navigation name, so it must match a case in Navigate or
            // an entry in the module catalog. "Dashboard" starts selected.
            AddMenuItem("▦", "Dashboard", selected: true);
            AddMenuItem("🔍", "Free Text Search");
            AddMenuItem("⛃", "Advanced Search");
            AddMenuItem("❝", "Citation Search");
            AddMenuItem("📜", "Act & Section Search");
            AddMenuItem("📁", "My Cases");
            AddMenuItem("📔", "Case Diary");
            AddMenuItem("📅", "Hearings / Calendar");
            AddMenuItem("👥", "Clients");
            AddMenuItem("📄", "Documents");
            AddMenuItem("📝", "Drafts & Templates");
            AddMenuItem("🔔", "Notices");
            AddMenuItem("✔", "Tasks");
            AddMenuItem("🔖", "Bookmarks");
            AddMenuItem("💳", "Fees & Billing");
            AddMenuItem("🗑", "Recycle Bin");

            // menuFlow is added first and the docked header and footer after it, so they take
            // their space and the menu fills what is left.
            panel.Controls.Add(menuFlow);
            panel.Controls.Add(footer);
            panel.Controls.Add(logoArea);
        }

        /// <summary>
        /// Builds one 232 × 40 sidebar item with a glyph label and a text label and appends it to
        /// menuFlow. The selected flag sets the initial colour and bold text.
        /// </summary>
        private void AddMenuItem(string glyph, string text, bool selected = false)
        {
            Panel item = new Panel
            {
                Width = 232,
                Height = 40,
                Margin = new Padding(8, 1, 8, 1),
                BackColor = selected ? AppConstants.SidebarSelected : AppConstants.SidebarDark,
                Cursor = Cursors.Hand,
                Tag = text
            };

            Label iconLabel = new Label
            {
                Text = glyph,
                Dock = DockStyle.Left,
                Width = 40,
                Font = new Font("Segoe UI Emoji", 11f),
                ForeColor = AppConstants.White,
                TextAlign = ContentAlignment.MiddleCenter
            };
            Label textLabel = new Label
            {
                Text = text,
                Dock = DockStyle.Fill,
                Font = new Font("Segoe UI", 9.5f, selected ? FontStyle.Bold : FontStyle.Regular),
                ForeColor = AppConstants.White,
                TextAlign = ContentAlignment.MiddleLeft
            };

            item.Controls.Add(textLabel);
            item.Controls.Add(iconLabel);

            // Records the initial selection, so the first SelectMenuItem call restyles it.
            if (selected) _selectedMenuItem = item;

            void Attach(Control c)
            {
                c.Click += MenuItem_Click;
                c.MouseEnter += MenuItem_MouseEnter;
                c.MouseLeave += MenuItem_MouseLeave;
            }
            // Tag sits on the panel itself so the handler can read it whether
            // the click lands on the panel or on a child label.
            item.Tag = text;
            // Handlers go on the panel and on both labels, because click, enter and leave events
            // on a child label are not raised on the panel.
            foreach (var c in new Control[] { item, iconLabel, textLabel })
            {
                c.Tag = text;
                Attach(c);
            }

            menuFlow.Controls.Add(item);
        }

        // ---------------------------------------------------------------
        // TOP BAR
        // ---------------------------------------------------------------
        private void BuildTopBar(out Panel panel)
        {
            // A 64 px white bar with the button group and user block at the right and a bottom
            // divider.
            panel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 64,
                BackColor = AppConstants.White,
                Padding = new Padding(20, 12, 20, 12)
            };

            // Bottom divider
            Panel bar = panel;
            // Draws a one-pixel divider along the bar's bottom edge.
            bar.Paint += (s, e) =>
            {
                using var pen = new Pen(AppConstants.CardBorder);
                e.Graphics.DrawLine(pen, 0, bar.Height - 1, bar.Width, bar.Height - 1);
            };

            // Placed by hand: the Resize handler below keeps the group 16 px from the bar's right
            // edge and 12 px from its top. The initial Location only applies until the bar has its
            // real width.
            FlowLayoutPanel rightGroup = new FlowLayoutPanel
            {
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                FlowDirection = FlowDirection.LeftToRight,
                AutoSize = true,
                WrapContents = false,
                Location = new Point(panel.Width - 470, 16),
                BackColor = Color.Transparent
            };

            // Each button's Tag is its navigation name. The Update button's caption differs from
            // its name, "Update Record".
            rightGroup.Controls.Add(MakeIconButton("📚", "Legal Research"));
            rightGroup.Controls.Add(MakeIconButton("📔", "Case Diary"));
            rightGroup.Controls.Add(MakeIconButton("🔔", "Notifications"));
            rightGroup.Controls.Add(MakeIconButton("✏", "Update", "Update Record", AppConstants.AccentRed));
            rightGroup.Controls.Add(MakeIconButton("⬇", "Update App", "Update App", AppConstants.AccentGreen));
            rightGroup.Controls.Add(MakeIconButton("❓", "Help"));

            // User label: icon + name + role stacked
            Panel userPanel = new Panel
            {
                Width = 190,
                Height = 44,
                BackColor = Color.Transparent,
                Margin = new Padding(8, 0, 0, 0)
            };
            Label icon = new Label
            {
                Text = "👤",
                Dock = DockStyle.Left,
                Width = 40,
                Font = new Font("Segoe UI Emoji", 14f),
                ForeColor = AppConstants.SidebarDark,
                TextAlign = ContentAlignment.MiddleCenter
            };
            // DashboardForm_Load replaces this build-time text with the registered advocate name
            // when a registration is found.
            lblUserName = new Label
            {
                Text = "Adv. Sameer Joshi",
                Dock = DockStyle.Top,
                Height = 22,
                Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
                ForeColor = AppConstants.TextDark,
                TextAlign = ContentAlignment.BottomLeft
            };
            lblUserRole = new Label
            {
                Text = "",
                Dock = DockStyle.Top,
                Height = 18,
                Font = new Font("Segoe UI", 8f),
                ForeColor = AppConstants.TextMuted,
                TextAlign = ContentAlignment.TopLeft
            };
            Panel textArea = new Panel { Dock = DockStyle.Fill, Padding = new Padding(0, 3, 0, 0), BackColor = Color.Transparent };
            textArea.Controls.Add(lblUserRole);
            textArea.Controls.Add(lblUserName);
            userPanel.Controls.Add(textArea);
            userPanel.Controls.Add(icon);
            rightGroup.Controls.Add(userPanel);

            // Example: a 1000 px bar with a 600 px group places the group at x = 384.
            bar.Resize += (s, e) => rightGroup.Location =
                new Point(bar.Width - rightGroup.Width - 16, 12);

            panel.Controls.Add(rightGroup);
        }

        /// <summary>
        /// The caption doubles as the navigation name.
        /// </summary>
        private Panel MakeIconButton(string glyph, string label)
            => MakeIconButton(glyph, label, label, null);

        private Panel MakeIconButton(string glyph, string label, string navigateName)
            => MakeIconButton(glyph, label, navigateName, null);

        /// <summary>
        /// An accent colour tints both the glyph and the caption and makes the caption bold.
        /// Without one, the glyph uses the sidebar colour and the caption the muted text colour.
        /// </summary>
        private Panel MakeIconButton(string glyph, string label, string navigateName, Color? accent)
        {
            Color glyphColor = accent ?? AppConstants.SidebarDark;
            Color labelColor = accent ?? AppConstants.TextMuted;

            // The navigation name is stored on the panel and on both labels, so FeatureClick finds
            // it wherever the click lands.
            Panel p = new Panel
            {
                Width = 64,
                Height = 44,
                BackColor = Color.Transparent,
                Cursor = Cursors.Hand,
                Tag = navigateName
            };

            Label lblIcon = new Label
            {
                Text = glyph,
                Dock = DockStyle.Top,
                Height = 24,
                Font = new Font("Segoe UI Emoji", 11f),
                ForeColor = glyphColor,
                TextAlign = ContentAlignment.MiddleCenter,
                Tag = navigateName
            };
            Label lblCaption = new Label
            {
                Text = label,
                Dock = DockStyle.Fill,
                Font = new Font("Segoe UI", 7.5f, accent != null ? FontStyle.Bold : FontStyle.Regular),
                ForeColor = labelColor,
                TextAlign = ContentAlignment.TopCenter,
                Tag = navigateName
            };
            p.Controls.Add(lblCaption);
            p.Controls.Add(lblIcon);

            foreach (var c in new Control[] { p, lblIcon, lblCaption })
                c.Click += FeatureClick;
            return p;
        }

        // ---------------------------------------------------------------
        // CONTENT
        // ---------------------------------------------------------------
        private void BuildContent(out Panel panel)
        {
            // The 12 px padding is the margin UpdateDashboardLayoutBounds keeps around the grid.
            panel = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = AppConstants.ContentBg,
                Padding = new Padding(12, 12, 12, 12)
            };

            // 3-column grid:
            //   col 0 : Latest Law Points
            //   col 1 : Case Status (top) + Recently Opened Judgments (bottom)
            //   col 2 : Recent Judgments / Orders
            dashboardLayout = new TableLayoutPanel
            {
                ColumnCount = 3,
                RowCount = 2,
                BackColor = AppConstants.ContentBg,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            // Three columns of about a third each, summing to 100 %. The rows split 52/48, which
            // only the middle column uses, since the outer cards span both rows.
            dashboardLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33f));
            dashboardLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33f));
            dashboardLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.34f));
            dashboardLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 52f));
            dashboardLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 48f));

            // Fills the grid's cells and stores the card bodies the Populate methods use later.
            BuildDashboardCards(dashboardLayout);

            panel.Controls.Add(dashboardLayout);

            // Every resize of the content panel re-runs the manual grid sizing.
            panel.Resize += new System.EventHandler(this.ContentPanel_Resize);
        }

        /// <summary>
        /// Fills the grid with four cards and stores their list bodies in fields that the Populate
        /// methods fill later. Law points take column 0 across both rows, case status the top of
        /// column 1, recent judgements column 2 across both rows, and recently opened the bottom of
        /// column 1.
        /// </summary>
        private void BuildDashboardCards(TableLayoutPanel grid)
        {
            // ---------- Left: Latest Law Points (tall) ----------
            Panel lawPoints = MakeCard("Latest Law Points", string.Empty, out Panel lawPointsBody);

            FlowLayoutPanel lawPointsList = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                AutoScroll = true,
                BackColor = AppConstants.White,
                Padding = new Padding(0)
            };
            // The law points list is a FlowLayoutPanel, so AddLongNoteRow sizes its rows by hand.
            longNotesBody = lawPointsList;

            // Its Tag sends a click through FeatureClick to My Cases.
            Label lawPointsViewAll = new Label
            {
                Text = "View All Cases",
                Dock = DockStyle.Bottom,
                Height = 30,
                Font = new Font("Segoe UI", 9f, FontStyle.Bold),
                ForeColor = AppConstants.LinkBlue,
                TextAlign = ContentAlignment.MiddleCenter,
                Cursor = Cursors.Hand,
                Tag = "My Cases"
            };
            lawPointsViewAll.Click += FeatureClick;

            lawPointsBody.Controls.Add(lawPointsViewAll);
            lawPointsBody.Controls.Add(lawPointsList);

            grid.Controls.Add(lawPoints, 0, 0);
            grid.SetRowSpan(lawPoints, 2);

            // ---------- Middle-top: Case Status Overview ----------
            Panel caseStatus = MakeCard("Case Status Overview", string.Empty, out Panel statusBody);

            // Fixed 200 px on the left of the status card; DonutPanel_Paint fits the ring inside
            // it.
            donutPanel = new Panel
            {
                Dock = DockStyle.Left,
                Width = 200,
                BackColor = AppConstants.White
            };
            donutPanel.Paint += DonutPanel_Paint;

            // Vertically centered legend. Computed after layout because autosized
            // labels don't know their height until they have been rendered.
            Panel legendHost = new Panel { Dock = DockStyle.Fill, BackColor = AppConstants.White };
            // Grows and shrinks to fit its six rows; the host's Resize handler centres it
            // vertically.
            FlowLayoutPanel legend = new FlowLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                BackColor = AppConstants.White,
                Location = new Point(8, 0)
            };
            // One row per case status, each value in "{count} ({percent}%)" form.
            legend.Controls.Add(MakeLegend(AppConstants.AccentBlue,   "Pending",         "0 (00.00%)"));
            legend.Controls.Add(MakeLegend(AppConstants.AccentAmber,  "In Progress",     "0 (00.00%)"));
            legend.Controls.Add(MakeLegend(AppConstants.AccentGreen,  "Hearing Today",   "0 (00.00%)"));
            legend.Controls.Add(MakeLegend(AppConstants.AccentPurple, "Awaiting Orders", "0 (00.00%)"));
            legend.Controls.Add(MakeLegend(AppConstants.AccentTeal,   "Disposed",        "0 (00.00%)"));
            legend.Controls.Add(MakeLegend(AppConstants.AccentRed,    "Closed",          "0 (00.00%)"));

            legendHost.Controls.Add(legend);
            // Example: a 180 px host holding six 26 px rows, each with 1 px above and below (168
            // px in all), puts the legend's top at 6.
            legendHost.Resize += (_, __) =>
                legend.Top = Math.Max(0, (legendHost.Height - legend.Height) / 2);

            statusBody.Controls.Add(legendHost);
            statusBody.Controls.Add(donutPanel);

            // Footer link
            Label statusLink = new Label
            {
                Text = "View All Cases",
                Dock = DockStyle.Bottom,
                Height = 28,
                Font = new Font("Segoe UI", 9f, FontStyle.Bold),
                ForeColor = AppConstants.LinkBlue,
                TextAlign = ContentAlignment.MiddleCenter,
                Cursor = Cursors.Hand,
                Tag = "My Cases"
            };
            statusLink.Click += FeatureClick;
            statusBody.Controls.Add(statusLink);

            grid.Controls.Add(caseStatus, 1, 0);

            // ---------- Right: Recent Judgments / Orders (tall) ----------
            Panel recentJudgments = MakeCard("Recent Judgments / Orders", "View All", out Panel judgmentsBody);

            // The judgements list is a plain Panel, so AddJudgmentRow docks its rows to the top
            // and reorders them.
            Panel judgmentsList = new Panel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                BackColor = AppConstants.White
            };
            this.recentJudgmentsBody = judgmentsList;

            Label judgmentsViewAll = new Label
            {
                Text = "View All Judgments",
                Dock = DockStyle.Bottom,
                Height = 28,
                Font = new Font("Segoe UI", 9f, FontStyle.Bold),
                ForeColor = AppConstants.LinkBlue,
                TextAlign = ContentAlignment.MiddleCenter,
                Cursor = Cursors.Hand,
                Tag = "Recent Judgments / Orders"
            };
            // Its Tag routes to the same list as the Bookmarks menu item.
            judgmentsViewAll.Click += FeatureClick;

            judgmentsBody.Controls.Add(judgmentsList);
            judgmentsBody.Controls.Add(judgmentsViewAll);

            grid.Controls.Add(recentJudgments, 2, 0);
            grid.SetRowSpan(recentJudgments, 2);

            // ---------- Middle-bottom: Recently Opened Judgments ----------
            Panel recentlyOpened = MakeCard("Recently Opened Judgments", "View All", out Panel recentlyOpenedCardBody);

            // A flow list, so AddJudgmentRow pins each row to its width.
            FlowLayoutPanel recentlyOpenedList = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                AutoScroll = true,
                BackColor = AppConstants.White,
                Padding = new Padding(0)
            };
            recentlyOpenedBody = recentlyOpenedList;

            recentlyOpenedCardBody.Controls.Add(recentlyOpenedList);

            grid.Controls.Add(recentlyOpened, 1, 1);
        }

        // ---------------------------------------------------------------
        // FOOTER
        // ---------------------------------------------------------------
        private void BuildFooter(out Panel panel)
        {
            // A 46 px dark strip at the bottom of the content host, laid out left to right.
            panel = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 46,
                BackColor = AppConstants.SidebarDark
            };

            FlowLayoutPanel flow = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
                BackColor = AppConstants.SidebarDark,
                Padding = new Padding(16, 6, 16, 6)
            };

            // Only the user and valid-until labels are kept in fields; DashboardForm_Load and
            // ShowDemoStatus rewrite them. The other blocks keep their build-time text.
            flow.Controls.Add(MakeFooterBlock("🛡", "License", "TALROMEX Advocate", out _));
            flow.Controls.Add(lblFooterValid = MakeFooterSecondary("Valid Up To : 31-12-2026"));
            flow.Controls.Add(MakeFooterSeparator());

            flow.Controls.Add(MakeFooterBlock("👤", "User", "Adv. Sameer Joshi", out lblFooterUser));
            flow.Controls.Add(MakeFooterSeparator());

            flow.Controls.Add(MakeFooterBlock("🔄", "Index Status", "Updated", out _));
            flow.Controls.Add(MakeFooterSecondary("Total Documents : 54,32,198"));
            flow.Controls.Add(MakeFooterSeparator());

            flow.Controls.Add(lblFooterVersion = MakeFooterSecondary("Application Version : 1.0.0.0     Last Login : 28-06-2026 09:05 AM"));

            panel.Controls.Add(flow);
        }

        /// <summary>
        /// Builds a 200 px block with a glyph and a "caption : value" label, and hands the label
        /// back through valueLabel so the caller can update it.
        /// </summary>
        private Panel MakeFooterBlock(string glyph, string caption, string value, out Label valueLabel)
        {
            Panel p = new Panel
            {
                Width = 200,
                Height = 34,
                BackColor = Color.Transparent,
                Margin = new Padding(0, 0, 6, 0)
            };

            Label icon = new Label
            {
                Text = glyph,
                Dock = DockStyle.Left,
                Width = 24,
                Font = new Font("Segoe UI Emoji", 9f),
                ForeColor = AppConstants.Gold,
                TextAlign = ContentAlignment.MiddleCenter
            };

            valueLabel = new Label
            {
                Text = $"{caption} : {value}",
                Dock = DockStyle.Fill,
                Font = new Font("Segoe UI", 8.5f, FontStyle.Bold),
                ForeColor = AppConstants.White,
                TextAlign = ContentAlignment.MiddleLeft
            };

            p.Controls.Add(valueLabel);
            p.Controls.Add(icon);
            return p;
        }

        /// <summary>
        /// Sizes itself to its text, with a 9 px top margin that lines it up with the taller
        /// blocks.
        /// </summary>
        private Label MakeFooterSecondary(string text) => new Label
        {
            Text = text,
            AutoSize = true,
            Margin = new Padding(0, 9, 12, 0),
            Font = new Font("Segoe UI", 8f),
            ForeColor = AppConstants.SidebarText
        };

        /// <summary>
        /// A single vertical bar that sizes itself, with a 12 px gap after it.
        /// </summary>
        private Label MakeFooterSeparator() => new Label
        {
            Text = "|",
            AutoSize = true,
            Margin = new Padding(0, 8, 12, 0),
            Font = new Font("Segoe UI", 9f),
            ForeColor = Color.FromArgb(70, 90, 120)
        };

        // ---------------------------------------------------------------
        // SHARED HELPERS
        // ---------------------------------------------------------------
        private Panel MakeStatCard(string glyph, Color tint, string title, string value, string subtitle)
            => MakeStatCard(glyph, tint, title, value, subtitle, out _);

        /// <summary>
        /// Builds a bordered tile: a tinted glyph strip, then a title, a large value and a subtitle
        /// stacked from the top. The value label is returned so the caller can update it.
        /// </summary>
        private Panel MakeStatCard(string glyph, Color tint, string title, string value, string subtitle, out Label valueLabel)
        {
            Panel card = new Panel
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(6),
                BackColor = AppConstants.White
            };
            card.Paint += (s, e) => DrawCardBorder(card, e);

            // The glyph background is the tint at alpha 20 out of 255, a faint wash of the same
            // colour.
            Label icon = new Label
            {
                Text = glyph,
                Dock = DockStyle.Left,
                Width = 54,
                Font = new Font("Segoe UI Emoji", 17f),
                ForeColor = tint,
                BackColor = Color.FromArgb(20, tint),
                TextAlign = ContentAlignment.MiddleCenter,
                Margin = new Padding(0)
            };

            Panel content = new Panel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(10, 12, 6, 6),
                BackColor = AppConstants.White
            };

            Label lblTitle = new Label
            {
                Text = title,
                Dock = DockStyle.Top,
                Height = 18,
                Font = new Font("Segoe UI", 8.5f, FontStyle.Bold),
                ForeColor = AppConstants.TextMuted
            };
            Label lblValue = new Label
            {
                Text = value,
                Dock = DockStyle.Top,
                Height = 42,
                Font = new Font("Segoe UI", 19f, FontStyle.Bold),
                ForeColor = AppConstants.TextDark,
                TextAlign = ContentAlignment.MiddleLeft,
                AutoEllipsis = true
            };
            valueLabel = lblValue;
            Label lblSub = new Label
            {
                Text = subtitle,
                Dock = DockStyle.Top,
                Height = 16,
                Font = new Font("Segoe UI", 7.5f),
                ForeColor = AppConstants.TextMuted
            };

            // Added bottom-first, so the title docks at the top, the value under it and the
            // subtitle last.
            content.Controls.Add(lblSub);
            content.Controls.Add(lblValue);
            content.Controls.Add(lblTitle);
            card.Controls.Add(content);
            card.Controls.Add(icon);
            return card;
        }

        /// <summary>
        /// Returns the bordered card and, through body, the padded panel that callers fill. A
        /// non-empty linkText adds a header link whose Tag is the card title, so clicking it
        /// navigates by that title.
        /// </summary>
        private Panel MakeCard(string title, string linkText, out Panel body)
        {
            Panel card = new Panel { Dock = DockStyle.Fill, Margin = new Padding(6), BackColor = AppConstants.White };
            card.Paint += (s, e) => DrawCardBorder(card, e);

            Panel header = new Panel
            {
                Dock = DockStyle.Top,
                Height = 42,
                BackColor = AppConstants.White,
                Padding = new Padding(14, 10, 14, 4)
            };

            Label lblTitle = new Label
            {
                Text = title,
                Dock = DockStyle.Left,
                AutoSize = true,
                Font = new Font("Segoe UI", 11f, FontStyle.Bold),
                ForeColor = AppConstants.TextDark
            };
            header.Controls.Add(lblTitle);

            if (!string.IsNullOrEmpty(linkText))
            {
                Label lblLink = new Label
                {
                    Text = linkText,
                    Dock = DockStyle.Right,
                    AutoSize = true,
                    Font = new Font("Segoe UI", 9f, FontStyle.Bold),
                    ForeColor = AppConstants.LinkBlue,
                    Cursor = Cursors.Hand,
                    Tag = title
                };
                lblLink.Click += FeatureClick;
                header.Controls.Add(lblLink);
            }

            body = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = AppConstants.White,
                Padding = new Padding(14, 6, 14, 8)
            };

            // The body is added before the header, so the header docks to the top first and the
            // body fills the rest.
            card.Controls.Add(body);
            card.Controls.Add(header);
            return card;
        }

        /// <summary>
        /// Builds a 56 px top-docked row with the time on the left, the title and subtitle in the
        /// middle, and the court and a tinted tag on the right.
        /// </summary>
        private void AddScheduleRow(Panel body, string time, string title, string sub, string court,
                                    string tag, Color tagColor)
        {
            Panel row = new Panel
            {
                Dock = DockStyle.Top,
                Height = 56,
                BackColor = AppConstants.White,
                Padding = new Padding(0, 4, 0, 4)
            };

            Label lblTime = new Label
            {
                Text = time,
                Dock = DockStyle.Left,
                Width = 64,
                Font = new Font("Segoe UI", 8.5f, FontStyle.Bold),
                ForeColor = AppConstants.AccentBlue,
                TextAlign = ContentAlignment.TopLeft
            };

            Panel middle = new Panel { Dock = DockStyle.Fill, BackColor = AppConstants.White };
            Label lblTitle = new Label
            {
                Text = title,
                Dock = DockStyle.Top,
                Height = 20,
                Font = new Font("Segoe UI", 9f, FontStyle.Bold),
                ForeColor = AppConstants.TextDark,
                AutoEllipsis = true
            };
            Label lblSub = new Label
            {
                Text = sub,
                Dock = DockStyle.Top,
                Height = 16,
                Font = new Font("Segoe UI", 8f),
                ForeColor = AppConstants.TextMuted,
                AutoEllipsis = true
            };
            middle.Controls.Add(lblSub);
            middle.Controls.Add(lblTitle);

            Panel tagPanel = new Panel { Dock = DockStyle.Right, Width = 96, BackColor = AppConstants.White };
            Label lblCourt = new Label
            {
                Text = court,
                Dock = DockStyle.Top,
                Height = 18,
                Font = new Font("Segoe UI", 7.5f),
                ForeColor = AppConstants.TextMuted,
                TextAlign = ContentAlignment.TopRight
            };
            Label lblTag = new Label
            {
                Text = tag,
                Dock = DockStyle.Top,
                Height = 20,
                Font = new Font("Segoe UI", 7.5f, FontStyle.Bold),
                ForeColor = tagColor,
                BackColor = Color.FromArgb(24, tagColor),
                TextAlign = ContentAlignment.MiddleCenter
            };
            tagPanel.Controls.Add(lblTag);
            tagPanel.Controls.Add(lblCourt);

            row.Controls.Add(middle);
            row.Controls.Add(tagPanel);
            row.Controls.Add(lblTime);

            body.Controls.Add(row);
            // Moving the row to index 0 lays it out below the rows added before it, so rows appear
            // in insertion order.
            body.Controls.SetChildIndex(row, 0);
        }

        /// <summary>
        /// Adds one row to either kind of body and returns it so the caller can wire clicks. The
        /// judgements card, the recently opened card and the popup all use it.
        /// </summary>
        private Panel AddJudgmentRow(Panel body, string title, string sub, string date)
        {
            bool isFlow = body is FlowLayoutPanel;

            Panel row = new Panel
            {
                // Stacked by the flow layout when the card has one; docked to the
                // top when the card uses a plain Panel.
                Dock = isFlow ? DockStyle.None : DockStyle.Top,
                AutoSize = true,
                // The row must grow to fit its wrapped text, otherwise the
                // second line is clipped and looks like a label overlap.
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = AppConstants.White,
                Padding = new Padding(0, 5, 0, 8)
            };

            // In a FlowLayoutPanel a docked row can't know its own width, so
            // pin it to the card's content width and update it on resize.
            if (isFlow)
            {
                // Example: a popup list whose client area is 600 px wide with 14 px left and right
                // padding gives a 572 px row.
                int rowWidth = Math.Max(0, body.ClientSize.Width - body.Padding.Horizontal);
                if (rowWidth > 0) row.Width = rowWidth;
                row.Margin = Padding.Empty;
            }

            Label icon = new Label
            {
                Text = "⚖",
                Dock = DockStyle.Left,
                Width = 32,
                Font = new Font("Segoe UI Emoji", 13f),
                ForeColor = AppConstants.AccentAmber,
                TextAlign = ContentAlignment.TopCenter
            };

            // Date is anchored to the right; the title block
            // stacks above the case number tightly.
            Label lblDate = new Label
            {
                Text = date,
                Dock = DockStyle.Right,
                Width = 92,
                Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
                ForeColor = AppConstants.AccentGreen,
                TextAlign = ContentAlignment.TopRight
            };

            // Text block: AutoSize height grows to fit the wrapped lines.
            Panel textBlock = new Panel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = AppConstants.White
            };

            Label lblTitle = new Label
            {
                Text = title,
                Dock = DockStyle.Top,
                AutoSize = true,
                Font = new Font("Segoe UI", 11f, FontStyle.Bold),
                ForeColor = AppConstants.TextDark
            };
            Label lblSub = new Label
            {
                Text = sub,
                Dock = DockStyle.Top,
                AutoSize = true,
                Font = new Font("Segoe UI", 9.5f),
                ForeColor = AppConstants.TextMuted,
                Padding = new Padding(0, 2, 0, 0)
            };

            // Keeps a flow row at the card's width and pins the text block's wrap
            // width to the space available beside the date and icon. Values are
            // only assigned when they change, so a re-fired handler settles.
            Action rewrap = () =>
            {
                if (isFlow)
                {
                    int bodyWidth = Math.Max(0, body.ClientSize.Width - body.Padding.Horizontal);
                    // Pinned through the size limits: an auto-sized row shrinks back from a set
                    // Width, which raised SizeChanged again without end.
                    if (bodyWidth > 0 && row.MinimumSize.Width != bodyWidth)
                        row.MinimumSize = row.MaximumSize = new Size(bodyWidth, 0);
                }

                // Example: a 300 px row with no horizontal padding, less the 32 px icon and the 92
                // px date, leaves 176 px for the title and subtitle.
                int innerWidth = Math.Max(0, row.ClientSize.Width
                                              - row.Padding.Horizontal
                                              - icon.Width
                                              - lblDate.Width);
                // Before the row has room beside the icon and date, nothing is set and a later
                // resize retries.
                if (innerWidth <= 0) return;

                if (lblTitle.MaximumSize.Width != innerWidth)
                    lblTitle.MaximumSize = new Size(innerWidth, 0);
                if (lblSub.MaximumSize.Width != innerWidth)
                    lblSub.MaximumSize = new Size(innerWidth, 0);
            };

            textBlock.SizeChanged += (_, __) => rewrap();
            // Fires once the flow layout has assigned the row its real width.
            row.SizeChanged += (_, __) => rewrap();
            // Also fires when a scrollbar appears, reflowing every row. Unhooked when the row is
            // disposed, so removed rows leave no handler on the body.
            EventHandler bodyResized = (_, __) => rewrap();
            body.SizeChanged += bodyResized;
            row.Disposed += (_, __) => body.SizeChanged -= bodyResized;

            textBlock.Controls.Add(lblSub);
            textBlock.Controls.Add(lblTitle);

            row.Controls.Add(textBlock);
            row.Controls.Add(lblDate);
            // Laid out from the last added: the icon docks left, the date right, and the
            // top-docked text block takes the width between them.
            row.Controls.Add(icon);

            body.Controls.Add(row);
            // DockStyle.Top rows are docked in reverse child order, so send the
            // newest row to the front to keep top-down order. A FlowLayoutPanel
            // stacks by Controls order instead.
            if (!isFlow) body.Controls.SetChildIndex(row, 0);
            // Sets the widths at once; the resize events take over from here.
            rewrap();

            return row;
        }

        /// <summary>
        /// Builds one legend row and registers its value label in _legendValues under the row's
        /// label text, where LoadCaseStatus finds it.
        /// </summary>
        private Panel MakeLegend(Color color, string label, string value)
        {
            Panel p = new Panel { Width = 230, Height = 26, BackColor = AppConstants.White, Margin = new Padding(0, 1, 0, 1) };

            Panel dot = new Panel
            {
                Dock = DockStyle.Left,
                Width = 20,
                BackColor = AppConstants.White
            };
            // The 10 px dot is drawn 8 px down in a 26 px row, leaving 8 px above and below it.
            dot.Paint += (s, e) =>
            {
                using (var b = new SolidBrush(color))
                    e.Graphics.FillEllipse(b, 2, 8, 10, 10);
            };

            Label lblLabel = new Label
            {
                Text = label,
                Dock = DockStyle.Left,
                Width = 110,
                Font = new Font("Segoe UI", 8.5f),
                ForeColor = AppConstants.TextDark,
                TextAlign = ContentAlignment.MiddleLeft
            };
            Label lblValue = new Label
            {
                Text = value,
                Dock = DockStyle.Fill,
                Font = new Font("Segoe UI", 8.5f, FontStyle.Bold),
                ForeColor = AppConstants.TextMuted,
                TextAlign = ContentAlignment.MiddleLeft
            };

            p.Controls.Add(lblValue);
            p.Controls.Add(lblLabel);
            p.Controls.Add(dot);

            // Indexer assignment replaces any label already registered under the same text instead
            // of throwing.
            _legendValues[label] = lblValue;
            return p;
        }

        /// <summary>
        /// One-pixel border drawn just inside the card's edges, shared by every card.
        /// </summary>
        private static void DrawCardBorder(Panel card, PaintEventArgs e)
        {
            using (var pen = new Pen(AppConstants.CardBorder))
                e.Graphics.DrawRectangle(pen, 0, 0, card.Width - 1, card.Height - 1);
        }

        /// <summary>
        /// Ticks every 1000 ms once DashboardForm_Load starts it; it is owned by components.
        /// </summary>
        private System.Windows.Forms.Timer clockTimer = null;

        /// <summary>
        /// Filled during InitializeComponent by MakeLegend. Its keys must match the _caseStatus
        /// labels exactly.
        /// </summary>
        private readonly Dictionary<string, Label> _legendValues = new Dictionary<string, Label>();
        private Panel sidebar = null;
        private FlowLayoutPanel menuFlow = null;
        private Label lblSidebarDate = null;
        private Label lblSidebarTime = null;

        private Panel topBar = null;
        private Label lblUserName = null;
        private Label lblUserRole = null;

        /// <summary>
        /// Holds either the dashboard grid or the embedded child, plus the loading overlay while it
        /// is showing.
        /// </summary>
        private Panel content = null;
        /// <summary>
        /// Hidden while a module is embedded and positioned by hand in UpdateDashboardLayoutBounds.
        /// </summary>
        private TableLayoutPanel dashboardLayout = null;
        private Panel donutPanel = null;
        private Panel recentJudgmentsBody = null;   // judgements body
        private Panel longNotesBody = null;         // law points body
        private Panel recentlyOpenedBody = null;    // recently opened judgements body

        private Label lblStatTotalCases = null;
        private Label lblStatTodayHearings = null;

        private Panel footer = null;
        /// <summary>
        /// Rewritten by ShowDemoStatus with the remaining days and a colour matching how close
        /// expiry is.
        /// </summary>
        private Label lblFooterValid = null;
        private Label lblFooterUser = null;
        private Label lblFooterVersion = null;
    }
}
