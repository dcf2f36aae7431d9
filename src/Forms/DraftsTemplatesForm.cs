/*
 * Implements the RecordListForm<DraftItem> overrides for drafts. The constructor gives the base
 * the screen text, four grid columns, the filters "All", "Templates" and "Drafts", and a "Body"
 * label, then adds editor rows for title, category and kind, and linked case. The body is edited
 * in the base's rtbBody. The remaining overrides read and write the repository, produce grid
 * cells, filter by kind and search term, and copy between a DraftItem and the editor.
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
    /// Drafts and reusable templates, listed as the repository returns them (templates first), with
    /// an editor for the title, category, kind, linked case and body.
    /// </summary>
    public sealed class DraftsTemplatesForm : RecordListForm<DraftItem>
    {
        /// <summary>
        /// FillEditor shows any category missing from this list as "Other".
        /// </summary>
        private static readonly string[] Categories = { "Petition", "Application", "Affidavit", "Legal Notice", "Reply", "Agreement", "Vakalatnama", "Other" };
        private static readonly string[] Kinds = { "Draft", "Template" };

        private readonly IDraftRepository _repository;
        private readonly TextBox txtTitle = UiTheme.CreateStyledTextBox();
        private readonly ComboBox cboCategory = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, FlatStyle = FlatStyle.Flat };
        private readonly ComboBox cboKind = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, FlatStyle = FlatStyle.Flat };
        private readonly TextBox txtLinkedCase = UiTheme.CreateStyledTextBox();

        public DraftsTemplatesForm(IDraftRepository repository, IExceptionLogger logger)
            : base(logger, "📝", "Drafts & Templates", "Keep your drafts and reusable templates in one place.", "Draft", "drafts",
                new[] { ("Title", 240), ("Category", 120), ("Kind", 80), ("Modified", 100) },
                new[] { "All", "Templates", "Drafts" }, "Body")
        {
            _repository = repository;
            cboCategory.Items.AddRange(Categories);
            cboKind.Items.AddRange(Kinds);
            AddEditorRow("Title", txtTitle);
            AddEditorRow("Category", cboCategory, "Kind", cboKind);
            AddEditorRow("Linked Case", txtLinkedCase);
        }

        protected override IReadOnlyList<DraftItem> LoadAll() => _repository.GetAll();

        /// <summary>
        /// The id the repository returns is written back into the item, so later updates and
        /// deletes target the new row.
        /// </summary>
        protected override void Insert(DraftItem item) => item.DraftId = _repository.Insert(item);

        protected override void Update(DraftItem item) => _repository.Update(item);

        protected override void Delete(DraftItem item) => _repository.Delete(item.DraftId);

        protected override string TitleOf(DraftItem item) => item.Title;

        /// <summary>
        /// Two items are the same record when their DraftIds match, whatever their content.
        /// </summary>
        protected override bool SameRecord(DraftItem a, DraftItem b) => a.DraftId == b.DraftId;

        /// <summary>
        /// These cells follow the four column headers passed to the base.
        /// </summary>
        protected override object[] Cells(DraftItem item) =>
            new object[] { item.Title, item.Category, item.IsTemplate ? "Template" : "Draft", item.ModifiedDate.ToString("dd MMM yyyy") };

        protected override bool Matches(DraftItem item, string filter, string term)
        {
            // "Templates" and "Drafts" narrow by kind; any other filter, such as "All", keeps both
            // kinds.
            var kindMatch = filter switch
            {
                "Templates" => item.IsTemplate,
                "Drafts" => !item.IsTemplate,
                _ => true
            };
            return kindMatch && (term.Length == 0 || Contains(item.Title, term) || Contains(item.Category, term)
                || Contains(item.LinkedCase, term) || Contains(item.Body, term));
        }

        protected override void FillEditor(DraftItem? item)
        {
            txtTitle.Text = item?.Title ?? string.Empty;
            // Contains is false for a null item, so a new draft selects "Other". Whenever Contains
            // is true, item is non-null.
            cboCategory.SelectedItem = Categories.Contains(item?.Category) ? item!.Category : "Other";
            // A null item or a non-template both show as "Draft".
            cboKind.SelectedItem = item?.IsTemplate == true ? "Template" : "Draft";
            txtLinkedCase.Text = item?.LinkedCase ?? string.Empty;
            rtbBody.Text = item?.Body ?? string.Empty;
        }

        /// <summary>
        /// Returns null after prompting when the title is empty, so nothing is saved.
        /// </summary>
        protected override DraftItem? BuildFromEditor()
        {
            var title = txtTitle.Text.Trim();
            if (title.Length == 0)
            {
                MessageBox.Show("Please enter a draft title.", "Drafts & Templates", MessageBoxButtons.OK, MessageBoxIcon.Information);
                txtTitle.Focus();
                return null;
            }

            return new DraftItem
            {
                DraftId = Current?.DraftId ?? 0,
                Title = title,
                Category = cboCategory.SelectedItem as string ?? string.Empty,
                IsTemplate = cboKind.SelectedItem as string == "Template",
                LinkedCase = txtLinkedCase.Text.Trim(),
                Body = rtbBody.Text
            };
        }
    }
}
