/*
 * Wraps the client repository and adds calls for a client's cases, documents and fees, with fixed
 * option lists for fee and document types. Most members pass straight through to a repository. Fee
 * totals are computed here by summing the fees the repository returns. Before a fee is inserted or
 * updated, NormalizeFee sets its Status from the amounts and due date, so any status the caller
 * set is replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talromex.Services
{
    public sealed class ClientStore
    {
        private readonly Repositories.IClientRepository _repository;
        private readonly Repositories.ICaseRepository _caseRepository;

        public ClientStore(Repositories.IClientRepository repository, Repositories.ICaseRepository caseRepository)
        {
            _repository = repository;
            _caseRepository = caseRepository;
        }

        public static readonly string[] FeeTypes = { "Professional Fee", "Consultation Fee", "Appearance Fee", "Drafting Fee", "Miscellaneous", "Retainer" };
        public static readonly string[] DocumentTypes = { "Identity Proof", "Agreement", "Court Order", "Invoice", "Correspondence", "Other" };

        public IReadOnlyList<Models.ClientItem> GetAll() => _repository.GetAll();
        public Models.ClientItem GetById(int clientId) => _repository.GetById(clientId);
        public int Add(Models.ClientItem item) => _repository.Insert(item);
        public void Update(Models.ClientItem item) => _repository.Update(item);
        public void Delete(int clientId) => _repository.Delete(clientId);
        public bool ExistsByName(string name, int? excludeClientId = null) => _repository.ExistsByName(name, excludeClientId);

        public IReadOnlyList<Models.CaseItem> GetCases(int clientId) => _caseRepository.GetByClientId(clientId);
        /// <summary>
        /// Loads the full list of the client's cases only to count it.
        /// </summary>
        public int GetCaseCount(int clientId) => GetCases(clientId).Count;

        public IReadOnlyList<Models.ClientDocumentItem> GetDocuments(int clientId) => _repository.GetDocuments(clientId);
        public IReadOnlyList<Models.ClientDocumentItem> GetAllDocuments() => _repository.GetAllDocuments();
        public int AddDocument(Models.ClientDocumentItem item) => _repository.InsertDocument(item);
        public void DeleteDocument(int documentId) => _repository.DeleteDocument(documentId);
        public Models.ClientDocumentItem GetDocumentById(int documentId) => _repository.GetDocumentById(documentId);

        public IReadOnlyList<Models.ClientFeeItem> GetFees(int clientId) => _repository.GetFees(clientId);
        public int AddFee(Models.ClientFeeItem item) => _repository.InsertFee(NormalizeFee(item));
        public void UpdateFee(Models.ClientFeeItem item) => _repository.UpdateFee(NormalizeFee(item));
        public void DeleteFee(int feeId) => _repository.DeleteFee(feeId);
        public Models.ClientFeeItem GetFeeById(int feeId) => _repository.GetFeeById(feeId);

        /// <summary>
        /// Totals are summed in memory from every fee of the client. Outstanding is billed minus
        /// paid, which reads the fees twice.
        /// </summary>
        public decimal GetTotalBilled(int clientId) => GetFees(clientId).Sum(f => f.Amount);
        public decimal GetTotalPaid(int clientId) => GetFees(clientId).Sum(f => f.PaidAmount);
        public decimal GetOutstanding(int clientId) => GetTotalBilled(clientId) - GetTotalPaid(clientId);

        /// <summary>
        /// The checks run in order, and the first match sets the status. Paid needs a positive
        /// Amount with PaidAmount at least that high. Any other positive payment is Partial. With
        /// no payment, a due date before today makes it Overdue, and otherwise it is Pending.
        /// Example: Amount 0 and PaidAmount 0 with no due date gives Pending. Amount 500 and
        /// PaidAmount 200 gives Partial, whatever the due date.
        /// </summary>
        private static Models.ClientFeeItem NormalizeFee(Models.ClientFeeItem item)
        {
            if (item.PaidAmount >= item.Amount && item.Amount > 0)
            {
                item.Status = "Paid";
            }
            else if (item.PaidAmount > 0)
            {
                item.Status = "Partial";
            }
            else if (item.DueDate.HasValue && item.DueDate.Value.Date < DateTime.Today)
            {
                item.Status = "Overdue";
            }
            else
            {
                item.Status = "Pending";
            }
            return item;
        }
    }
}
