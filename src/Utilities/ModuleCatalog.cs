/*
 * Holds a fixed lookup from menu names to module descriptors, filled once when the class is first
 * used. Build creates a case-insensitive dictionary and registers fourteen descriptors through a
 * local helper that maps one or more keys to the same descriptor instance, so aliases such as
 * "Billing" and "Fees & Billing" resolve to one object. TryGet is the only public entry point and
 * forwards straight to the dictionary. Each descriptor carries an emoji, a title, a one-line
 * summary, a longer paragraph and an array of features, each feature being an emoji, a name and a
 * line of text.
 */
using System;
using System.Collections.Generic;
using Talromex.Models;

namespace Talromex.Utilities
{
    /// <summary>
    /// Descriptions and feature lists for every module reachable from the menu.
    /// </summary>
    public static class ModuleCatalog
    {
        /// <summary>
        /// Set by the static field initializer, so Build runs once before the first TryGet;
        /// nineteen keys end up pointing at fourteen descriptors.
        /// </summary>
        private static readonly Dictionary<string, ModuleDescriptor> Modules = Build();

        /// <summary>
        /// Matches name ignoring letter case, so "billing" finds the same entry as "Billing"; when
        /// nothing matches it returns false and descriptor is left at its default value. A null
        /// name makes the dictionary throw ArgumentNullException rather than return false.
        /// </summary>
        public static bool TryGet(string name, out ModuleDescriptor descriptor)
        {
            return Modules.TryGetValue(name, out descriptor);
        }

        /// <summary>
        /// Constructs the whole map in one pass; every add call below runs before the map is
        /// returned, and their order would only matter if two calls shared a key.
        /// </summary>
        private static Dictionary<string, ModuleDescriptor> Build()
        {
            // OrdinalIgnoreCase ignores letter case without culture-specific rules, so lookups
            // behave the same under any machine locale, while emoji and ampersands in keys must
            // match exactly.
            var map = new Dictionary<string, ModuleDescriptor>(StringComparer.OrdinalIgnoreCase);

            // Registers one descriptor under every key given; the params array lets a call pass
            // just a title or a title plus aliases, and passing no keys would register nothing.
            void add(ModuleDescriptor descriptor, params string[] keys)
            {
                foreach (var key in keys)
                {
                    // The indexer assigns rather than calling Add, so a key already present is
                    // replaced by the later descriptor instead of throwing ArgumentException; the
                    // calls below use nineteen distinct keys, so no replacement happens.
                    map[key] = descriptor;
                }
            }

            // Reachable as "Drafts & Templates" or "Draft Document"; both keys reference this
            // single object, and as in every call here the first key repeats the descriptor's
            // title.
            add(new ModuleDescriptor("📝", "Drafts & Templates", "Create, reuse and manage legal document templates and drafts.",
                "Build a library of reusable pleadings, applications and letters. Start a new draft from a template, fill in merge fields from a case, and export the finished document.",
                new[]
                {
                    new ModuleFeature("📄", "Template Library", "Maintain standard pleadings, notices and agreement formats."),
                    new ModuleFeature("✏", "New Draft", "Start a document from a template and edit it inline."),
                    new ModuleFeature("🔗", "Merge Fields", "Auto-fill party, court and case details from a linked case."),
                    new ModuleFeature("🕘", "Version History", "Track revisions and revert to an earlier draft."),
                    new ModuleFeature("📤", "Export", "Save finished drafts to Word or PDF.")
                }),
                "Drafts & Templates", "Draft Document");

            // Notices has a single key, its title, so only that name in any letter case finds it.
            add(new ModuleDescriptor("🔔", "Notices", "Track statutory and client notices with their deadlines.",
                "Record notices issued and received, link them to a case, and stay ahead of response deadlines with reminders.",
                new[]
                {
                    new ModuleFeature("➕", "Issue Notice", "Draft and record a new legal notice."),
                    new ModuleFeature("📥", "Track Responses", "Log replies and follow-ups against each notice."),
                    new ModuleFeature("⏰", "Deadline Alerts", "Get reminded before a response window closes."),
                    new ModuleFeature("📄", "Notice Templates", "Reuse common notice formats.")
                }),
                "Notices");

            // Two keys: "Tasks" and the alias "Task Manager" return the same descriptor.
            add(new ModuleDescriptor("✔", "Tasks", "Manage to-dos, assignments and deadlines for your practice.",
                "Create tasks, set priorities and due dates, assign them, and track progress to completion.",
                new[]
                {
                    new ModuleFeature("➕", "Create Task", "Add a task with notes and a linked case."),
                    new ModuleFeature("👤", "Assign", "Delegate tasks to team members."),
                    new ModuleFeature("🚩", "Priorities & Due Dates", "Flag urgent items and schedule deadlines."),
                    new ModuleFeature("⏰", "Reminders", "Receive alerts as deadlines approach."),
                    new ModuleFeature("📊", "Status Tracking", "Move tasks through pending, in-progress and done.")
                }),
                "Tasks", "Task Manager");

            // "Case Law Search" is both an alias key here and the name of this module's first
            // feature; only the key form affects lookup.
            add(new ModuleDescriptor("🔎", "Legal Research", "Search statutes, precedents and commentaries in one place.",
                "Run focused legal research across case law and statutes, then save your findings as notes attached to a matter.",
                new[]
                {
                    new ModuleFeature("⚖", "Case Law Search", "Find precedents by topic, party or citation."),
                    new ModuleFeature("📜", "Statute Lookup", "Locate sections of bare acts and rules."),
                    new ModuleFeature("❝", "Citations", "Trace and verify reported citations."),
                    new ModuleFeature("🗒", "Research Notes", "Save annotations and link them to a case.")
                }),
                "Legal Research", "Case Law Search");

            // Aliased by "Court Rules" as well as the title, so TryGet("court rules") returns this
            // Acts & Rules descriptor.
            add(new ModuleDescriptor("📜", "Acts & Rules", "Browse bare acts, rules and their amendments.",
                "Read and search central and state legislation, jump to a section, and bookmark provisions you rely on often.",
                new[]
                {
                    new ModuleFeature("📚", "Act Library", "Browse a catalogue of acts and rules."),
                    new ModuleFeature("🔍", "Section Search", "Jump straight to a section or provision."),
                    new ModuleFeature("🆕", "Amendments", "See the latest amendments and effective dates."),
                    new ModuleFeature("🔖", "Bookmarks", "Save provisions for quick reference.")
                }),
                "Acts & Rules", "Court Rules");

            // Single key; "Export" appears as a feature name in several modules but is never a
            // key, so TryGet("Export") returns false.
            add(new ModuleDescriptor("📋", "Orders", "Track interim and final orders across your cases.",
                "Record orders passed in each matter, monitor compliance steps and deadlines, and export order summaries.",
                new[]
                {
                    new ModuleFeature("➕", "Record Order", "Capture order date, bench and gist."),
                    new ModuleFeature("🔗", "Link to Case", "Attach orders to the relevant matter."),
                    new ModuleFeature("✅", "Compliance Tracking", "Track directions and due dates from each order."),
                    new ModuleFeature("📤", "Export", "Generate an order summary for the client.")
                }),
                "Orders");

            // The short alias "Billing" and the title both map here.
            add(new ModuleDescriptor("💳", "Fees & Billing", "Manage client invoices, fees and payments.",
                "Generate invoices, record payments, and keep an eye on outstanding dues with simple billing reports.",
                new[]
                {
                    new ModuleFeature("🧾", "Generate Invoice", "Raise invoices for professional fees and expenses."),
                    new ModuleFeature("💰", "Record Payment", "Log receipts against invoices."),
                    new ModuleFeature("⚠", "Outstanding Dues", "See pending balances per client."),
                    new ModuleFeature("📊", "Fee Reports", "Summaries of billed and collected amounts.")
                }),
                "Fees & Billing", "Billing");

            // Only the title is a key; "Case Reports" and the other feature names are not looked
            // up.
            add(new ModuleDescriptor("📊", "Reports", "Generate practice and case analytics.",
                "Produce reports on cases, hearings and finances, and export them for record-keeping or review.",
                new[]
                {
                    new ModuleFeature("📁", "Case Reports", "Status, stage and outcome summaries."),
                    new ModuleFeature("📅", "Hearing Reports", "Upcoming and past hearing schedules."),
                    new ModuleFeature("💹", "Financial Summary", "Billing, collections and dues at a glance."),
                    new ModuleFeature("📤", "Export", "Save reports to Excel or PDF.")
                }),
                "Reports");

            // Feature arrays vary in length, three here against five for Tasks; nothing in Build
            // requires a fixed count.
            add(new ModuleDescriptor("🕘", "Search History", "Review and re-run your recent searches.",
                "Keep a trail of your free-text, advanced and citation searches so you can quickly return to earlier work.",
                new[]
                {
                    new ModuleFeature("🕘", "Recent Searches", "See your latest queries and filters."),
                    new ModuleFeature("🔁", "Re-run Search", "Repeat a previous search with one click."),
                    new ModuleFeature("🧹", "Clear History", "Remove individual entries or clear all.")
                }),
                "Search History");

            // The key "Bookmarks" belongs to this module alone; the "Bookmarks" feature inside
            // Acts & Rules is only a feature name and cannot collide with it.
            add(new ModuleDescriptor("🔖", "Bookmarks", "Quick access to your saved judgements and cases.",
                "Bookmark important judgements and matters and organise them into folders for instant recall.",
                new[]
                {
                    new ModuleFeature("⚖", "Saved Judgements", "Return to judgements you flagged."),
                    new ModuleFeature("📁", "Saved Cases", "Pin the matters you work on most."),
                    new ModuleFeature("🗂", "Organise", "Group bookmarks into folders.")
                }),
                "Bookmarks");

            add(new ModuleDescriptor("🗑", "Recycle Bin", "Restore or permanently remove deleted items.",
                "Items you delete are held here so you can recover them, or clear the bin to remove them for good.",
                new[]
                {
                    new ModuleFeature("📁", "Deleted Items", "Review cases and records you removed."),
                    new ModuleFeature("♻", "Restore", "Put an item back where it belonged."),
                    new ModuleFeature("❌", "Permanent Delete", "Remove a single item for good."),
                    new ModuleFeature("🧹", "Empty Bin", "Clear everything in the recycle bin.")
                }),
                "Recycle Bin");

            // Single-key entries like this one and the two that follow are found only by their
            // title, ignoring case.
            add(new ModuleDescriptor("📖", "Legal Dictionary", "Look up legal terms, maxims and abbreviations.",
                "Search definitions of legal terminology and Latin maxims commonly used in pleadings and judgements.",
                new[]
                {
                    new ModuleFeature("🔍", "Term Search", "Find a definition by keyword."),
                    new ModuleFeature("📜", "Latin Maxims", "Browse common maxims and meanings."),
                    new ModuleFeature("🔖", "Favourites", "Save terms you reference often.")
                }),
                "Legal Dictionary");

            add(new ModuleDescriptor("📃", "Forms & Formats", "Standardised court forms and ready-to-use formats.",
                "Access a collection of statutory forms and drafting formats you can fill in and print.",
                new[]
                {
                    new ModuleFeature("📄", "Form Library", "Browse statutory and court forms."),
                    new ModuleFeature("✏", "Fill & Print", "Complete a form and print or export it."),
                    new ModuleFeature("🔗", "Case Linked", "Pre-fill forms from case details.")
                }),
                "Forms & Formats");

            add(new ModuleDescriptor("📰", "Law News", "Stay current with legal news and updates.",
                "Read curated legal news, notifications and circulars relevant to your practice.",
                new[]
                {
                    new ModuleFeature("📰", "Headlines", "Latest legal news and updates."),
                    new ModuleFeature("📢", "Notifications", "Government and court notifications."),
                    new ModuleFeature("🔖", "Save Articles", "Bookmark items to read later.")
                }),
                "Law News");

            // The returned map holds nineteen keys across fourteen descriptors; Modules keeps this
            // reference, and nothing in this class modifies the map afterwards.
            return map;
        }
    }
}
