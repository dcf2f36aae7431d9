/*
 * Declares InvoiceItem listing, insert returning an int, update, delete by id, and NextInvoiceNo,
 * which returns a string.
 */
using System.Collections.Generic;
using Talromex.Models;

namespace Talromex.Repositories
{
    public interface IInvoiceRepository
    {
        IReadOnlyList<InvoiceItem> GetAll();

        int Insert(InvoiceItem item);

        void Update(InvoiceItem item);

        void Delete(int invoiceId);

        string NextInvoiceNo();
    }
}
