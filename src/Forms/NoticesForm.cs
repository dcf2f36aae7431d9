/*
 * Manages notices by filling in the hooks of RecordListForm, which loads, filters, selects, saves
 * and deletes. This class supplies the four list columns and the filter entries. It also supplies
 * the editor fields, the repository calls and the overdue styling. FillEditor and BuildFromEditor
 * move one NoticeItem between the editor controls and a new object. The base class decides from
 * Current whether that object is inserted or updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Talromex.Models;
using Talromex.Repositories;
using Talromex.Services;
using Talromex.Utilities;

namespace Talromex.Forms
{
    /// <summary>
    /// Notices issued and received: a searchable list with a status filter and an editor. A notice
    /// whose deadline has passed stands out in red, as an overdue task does.
    /// </summary>
    public sealed class NoticesForm : RecordListForm<NoticeItem>
    {
        /// <summary>
        /// These arrays fill the combo boxes, and FillEditor also checks stored values against
        /// them. A value outside the list shows as the default choice instead. Statuses also feed
        /// the filter list.
        /// </summary>
        private static readonly string[] NoticeTypes = { "Legal Notice", "Demand Notice", "Reply Notice", "Show Cause Notice", "Circular", "Gazette Notification", "Other" };
        private static readonly string[] Directions = { "Issued", "Received" };
        private static readonly string[] Statuses = { "Draft", "Issued", "Received", "Awaiting Reply", "Responded", "Closed" };

        private readonly INoticeRepository _repository;
        private readonly TextBox txtSubject = UiTheme.CreateStyledTextBox();
        private readonly ComboBox cboType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, FlatStyle = FlatStyle.Flat };
        private readonly ComboBox cboDirection = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, FlatStyle = FlatStyle.Flat };
        private readonly ComboBox cboStatus = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, FlatStyle = FlatStyle.Flat };
        private readonly TextBox txtParty = UiTheme.CreateStyledTextBox();
        private readonly TextBox txtLinkedCase = UiTheme.CreateStyledTextBox();
        private readonly TextBox txtReference = UiTheme.CreateStyledTextBox();
        private readonly DateTimePicker dtpIssue = new DateTimePicker { Format = DateTimePickerFormat.Short, ShowCheckBox = true };
        private readonly DateTimePicker dtpDeadline = new DateTimePicker { Format = DateTimePickerFormat.Short, ShowCheckBox = true };

        /// <summary>
        /// The filter list is "All Statuses", the six statuses, then "Overdue": eight entries. The
        /// base class selects index 0, so the list opens unfiltered.
        /// </summary>
        public NoticesForm(INoticeRepository repository, IExceptionLogger logger)
            : base(logger, "📨", "Notices", "Track notices issued and received, their deadlines and replies.", "Notice", "notices",
                new[] { ("Subject", 230), ("Party", 140), ("Deadline", 100), ("Status", 110) },
                new[] { "All Statuses" }.Concat(Statuses).Concat(new[] { "Overdue" }), "Notice Text")
        {
            _repository = repository;
            cboType.Items.AddRange(NoticeTypes);
            cboDirection.Items.AddRange(Directions);
            cboStatus.Items.AddRange(Statuses);
            // Each call fills the next editor row, so the order of the calls is the order on
            // screen. Subject has no partner field and spans the whole row.
            AddEditorRow("Subject", txtSubject);
            AddEditorRow("Type", cboType, "Direction", cboDirection);
            AddEditorRow("Party", txtParty, "Status", cboStatus);
            AddEditorRow("Linked Case", txtLinkedCase, "Reference No.", txtReference);
            AddEditorRow("Issue Date", dtpIssue, "Deadline", dtpDeadline);
        }

        protected override IReadOnlyList<NoticeItem> LoadAll() => _repository.GetAll();

        /// <summary>
        /// The repository returns the new id, and storing it on the item lets the base class find
        /// the saved row again through SameRecord. A second Save then goes to Update.
        /// </summary>
        protected override void Insert(NoticeItem item) => item.NoticeId = _repository.Insert(item);

        protected override void Update(NoticeItem item) => _repository.Update(item);

        protected override void Delete(NoticeItem item) => _repository.Delete(item.NoticeId);

        protected override string TitleOf(NoticeItem item) => item.Subject;

        /// <summary>
        /// After a reload the rows hold the objects LoadAll returns, so two notices match by
        /// NoticeId rather than by reference.
        /// </summary>
        protected override bool SameRecord(NoticeItem a, NoticeItem b) => a.NoticeId == b.NoticeId;

        /// <summary>
        /// The cell order must match the four columns, and StyleRow relies on Deadline being cell 2
        /// and Status cell 3. A notice with no deadline shows "-".
        /// </summary>
        protected override object[] Cells(NoticeItem item) =>
            new object[] { item.Subject, item.PartyName, item.DeadlineDate?.ToString("dd MMM yyyy") ?? "-", item.Status };

        protected override bool Matches(NoticeItem item, string filter, string term)
        {
            // "Overdue" uses IsOverdue whatever the status is. Any other entry is compared with
            // Status ignoring case, so "Closed" matches a stored "closed".
            var statusMatch = filter switch
            {
                "All Statuses" => true,
                "Overdue" => item.IsOverdue,
                _ => string.Equals(item.Status, filter, StringComparison.OrdinalIgnoreCase)
            };
            // An empty term passes every notice that fits the filter. Otherwise the term must
            // appear, ignoring case, in at least one of the five text fields.
            return statusMatch && (term.Length == 0 || Contains(item.Subject, term) || Contains(item.PartyName, term)
                || Contains(item.LinkedCase, term) || Contains(item.ReferenceNo, term) || Contains(item.Body, term));
        }

        protected override void StyleRow(DataGridViewRow row, NoticeItem item)
        {
            // Only overdue rows change. The base class rebuilds every row on each filter pass, so
            // earlier styling never has to be undone.
            if (!item.IsOverdue) return;
            row.Cells[2].Style.ForeColor = AppConstants.AccentRed;
            row.Cells[3].Style.ForeColor = AppConstants.AccentRed;
            row.Cells[3].Style.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Bold);
        }

        protected override void FillEditor(NoticeItem? item)
        {
            txtSubject.Text = item?.Subject ?? string.Empty;
            // For a null item, item?.NoticeType is null and no array entry is null, so the default
            // is chosen. The item! is reached only when Contains succeeded, which means item is
            // not null.
            cboType.SelectedItem = NoticeTypes.Contains(item?.NoticeType) ? item!.NoticeType : NoticeTypes[0];
            cboDirection.SelectedItem = Directions.Contains(item?.Direction) ? item!.Direction : "Issued";
            cboStatus.SelectedItem = Statuses.Contains(item?.Status) ? item!.Status : "Draft";
            txtParty.Text = item?.PartyName ?? string.Empty;
            txtLinkedCase.Text = item?.LinkedCase ?? string.Empty;
            txtReference.Text = item?.ReferenceNo ?? string.Empty;
            // A new notice starts with today's issue date ticked. A notice without a deadline
            // leaves that picker unticked.
            SetDate(dtpIssue, item == null ? DateTime.Today : item.IssueDate);
            SetDate(dtpDeadline, item?.DeadlineDate);
            rtbBody.Text = item?.Body ?? string.Empty;
        }

        protected override NoticeItem? BuildFromEditor()
        {
            // A subject that is empty after trimming stops the save. The message is shown, focus
            // returns to the field, and returning null makes the base class skip Insert and
            // Update.
            var subject = txtSubject.Text.Trim();
            if (subject.Length == 0)
            {
                MessageBox.Show("Please enter a notice subject.", "Notices", MessageBoxButtons.OK, MessageBoxIcon.Information);
                txtSubject.Focus();
                return null;
            }

            return new NoticeItem
            {
                NoticeId = Current?.NoticeId ?? 0,
                Subject = subject,
                NoticeType = cboType.SelectedItem as string ?? string.Empty,
                Direction = cboDirection.SelectedItem as string ?? "Issued",
                Status = cboStatus.SelectedItem as string ?? "Draft",
                PartyName = txtParty.Text.Trim(),
                LinkedCase = txtLinkedCase.Text.Trim(),
                ReferenceNo = txtReference.Text.Trim(),
                IssueDate = GetDate(dtpIssue),
                DeadlineDate = GetDate(dtpDeadline),
                Body = rtbBody.Text
            };
        }
    }
}
