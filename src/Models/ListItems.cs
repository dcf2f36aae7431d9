using System;
using System.Collections.Generic;

namespace Talromex.Models
{
    /// <summary>
    /// Description of one clickable module card on the Main Menu.
    /// </summary>
    public sealed class ModuleDescriptor
    {
        /// <summary>
        /// Arguments are stored as given, with no null checks.
        /// </summary>
        public ModuleDescriptor(string glyph, string title, string subtitle, string description, IReadOnlyList<ModuleFeature> features)
        {
            Glyph = glyph;
            Title = title;
            Subtitle = subtitle;
            Description = description;
            Features = features;
        }

        public string Glyph { get; }
        public string Title { get; }
        public string Subtitle { get; }
        public string Description { get; }
        public IReadOnlyList<ModuleFeature> Features { get; }
    }

    /// <summary>
    /// A note / circular / gazette entry (issued or received).
    /// </summary>
    public sealed class NoticeItem
    {
        public int NoticeId { get; set; }
        public string Subject { get; set; } = string.Empty;
        public string NoticeType { get; set; } = string.Empty;
        public string Direction { get; set; } = "Issued";
        public string PartyName { get; set; } = string.Empty;
        public string LinkedCase { get; set; } = string.Empty;
        public string ReferenceNo { get; set; } = string.Empty;
        /// <summary>
        /// A null IssueDate or DeadlineDate means no date was set.
        /// </summary>
        public DateTime? IssueDate { get; set; }
        /// <summary>
        /// Only the date part is compared, so a deadline of today is not overdue until tomorrow. A
        /// null deadline never makes the notice overdue.
        /// </summary>
        public DateTime? DeadlineDate { get; set; }
        /// <summary>
        /// Only "Responded" or "Closed", in any case, stop a notice being overdue, so the default
        /// "Draft" still counts as open.
        /// </summary>
        public string Status { get; set; } = "Draft";
        public string Body { get; set; } = string.Empty;
        /// <summary>
        /// If these are never set they hold DateTime.MinValue.
        /// </summary>
        public DateTime CreatedDate { get; set; }
        public DateTime ModifiedDate { get; set; }

        /// <summary>True when a deadline has passed and the notice is not yet closed.</summary>
        public bool IsOverdue =>
            DeadlineDate.HasValue && DeadlineDate.Value.Date < DateTime.Today
            && !string.Equals(Status, "Responded", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(Status, "Closed", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A case-management task / deadline / follow-up.
    /// </summary>
    public sealed class TaskItem
    {
        public int TaskId { get; set; }
        public string Title { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string LinkedCase { get; set; } = string.Empty;
        public string AssignedTo { get; set; } = string.Empty;
        /// <summary>
        /// Only the date part counts. A null due date makes the task neither overdue nor due today.
        /// </summary>
        public DateTime? DueDate { get; set; }
        /// <summary>
        /// IsClosed does not look at this. Closure depends on Status alone.
        /// </summary>
        public DateTime? CompletedDate { get; set; }
        public string Priority { get; set; } = "Normal";
        /// <summary>
        /// Only "Completed" or "Cancelled", in any case, close the task. Any other value, including
        /// the default, leaves it open.
        /// </summary>
        public string Status { get; set; } = "Pending";
        public DateTime CreatedDate { get; set; }
        public DateTime ModifiedDate { get; set; }

        /// <summary>True when the task has a due date that has passed and is not yet closed.</summary>
        public bool IsOverdue => DueDate.HasValue && DueDate.Value.Date < DateTime.Today && !IsClosed;

        /// <summary>True when the task is due today and not yet closed.</summary>
        public bool IsDueToday => DueDate.HasValue && DueDate.Value.Date == DateTime.Today && !IsClosed;

        /// <summary>True when completed or cancelled.</summary>
        public bool IsClosed =>
            string.Equals(Status, "Completed", StringComparison.OrdinalIgnoreCase)
            || string.Equals(Status, "Cancelled", StringComparison.OrdinalIgnoreCase);
    }
}
