/*
 * Declares data access for ClientItem records and, keyed by client id, their ClientDocumentItem
 * and ClientFeeItem entries. Inserts of clients, documents and fees return an int, and documents
 * and fees can each be fetched or deleted by their own id.
 */
using System.Collections.Generic;
using Talromex.Models;

namespace Talromex.Repositories
{
    public interface IClientRepository
    {
        IReadOnlyList<ClientItem> GetAll();

        ClientItem GetById(int clientId);

        int Insert(ClientItem item);

        void Update(ClientItem item);

        void Delete(int clientId);

        /// <summary>
        /// The optional id lets a caller leave one client out of the name check.
        /// </summary>
        bool ExistsByName(string name, int? excludeClientId = null);

        IReadOnlyList<ClientDocumentItem> GetDocuments(int clientId);

        IReadOnlyList<ClientDocumentItem> GetAllDocuments();

        int InsertDocument(ClientDocumentItem item);

        void DeleteDocument(int documentId);

        ClientDocumentItem GetDocumentById(int documentId);

        IReadOnlyList<ClientFeeItem> GetFees(int clientId);

        int InsertFee(ClientFeeItem item);

        void UpdateFee(ClientFeeItem item);

        void DeleteFee(int feeId);

        ClientFeeItem GetFeeById(int feeId);
    }
}
