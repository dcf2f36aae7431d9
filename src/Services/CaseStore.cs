/*
 * Thin wrapper over the case repository. Each operation passes straight through to the matching
 * repository call, with no validation or caching added. It also exposes fixed lists of option
 * values for case fields.
 */
namespace Talromex.Services
{
    /// <summary>
    /// Construction only stores the repository, so each call goes straight to it.
    /// </summary>
    public sealed class CaseStore
    {
        private readonly Repositories.ICaseRepository _repository;

        public CaseStore(Repositories.ICaseRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// These arrays are public static readonly, but their contents can still be changed; the
        /// order of entries is the order they appear in.
        /// </summary>
        public static readonly string[] Courts = { "Supreme Court of India", "Bombay High Court", "Bombay High Court - Nagpur Bench", "Bombay High Court - Aurangabad Bench", "Bombay High Court - Goa Bench", "District & Sessions Court", "Civil Court (Senior Division)", "Civil Court (Junior Division)", "Chief Metropolitan Magistrate Court", "Family Court", "National Company Law Tribunal (NCLT)", "Debt Recovery Tribunal (DRT)", "Consumer Disputes Redressal Commission", "Motor Accident Claims Tribunal (MACT)" };
        public static readonly string[] CaseTypes = { "Writ Petition (WP)", "Public Interest Litigation (PIL)", "Civil Suit (CS)", "Special Civil Suit", "Civil Appeal (CA)", "First Appeal (FA)", "Second Appeal (SA)", "Criminal Appeal (CRA)", "Criminal Revision", "Criminal Writ Petition", "Special Leave Petition (SLP)", "Bail Application", "Anticipatory Bail Application", "Review Petition", "Contempt Petition", "Execution Petition", "Arbitration Petition", "Company Petition", "Insolvency Petition", "Family Court Petition", "Matrimonial Petition", "Motor Accident Claim (MACP)", "Consumer Complaint", "Tax Appeal", "Miscellaneous Application" };
        public static readonly string[] AppearingForParties = { "Petitioner / Appellant", "Respondent", "Plaintiff", "Defendant", "Complainant", "Accused", "Applicant", "Intervenor", "Caveator" };
        public static readonly string[] Priorities = { "Urgent", "High", "Normal", "Low" };
        public static readonly string[] Stages = { "Admission", "Arguments", "Evidence", "Mediation", "Final Hearing", "Orders", "Disposed", "Closed" };
        public static readonly string[] Statuses = { "Pending", "In Progress", "Hearing Today", "Awaiting Orders", "Disposed", "Closed" };

        public System.Collections.Generic.IReadOnlyList<Models.CaseItem> GetAll() => _repository.GetAll();
        public void Add(Models.CaseItem item) => _repository.Insert(item);
        public void Update(Models.CaseItem item) => _repository.Update(item);
        public void Delete(int caseId) => _repository.Delete(caseId);
        /// <summary>
        /// The second overload leaves out one case id, which lets an edit keep its own case number
        /// without matching itself.
        /// </summary>
        public bool Exists(string caseNumber) => _repository.Exists(caseNumber);
        public bool Exists(string caseNumber, int excludeCaseId) => _repository.Exists(caseNumber, excludeCaseId);
    }
}
