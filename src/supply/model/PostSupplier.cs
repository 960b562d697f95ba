/*
 * Supplier fields as a plain object to send, with no logic: id, code, name, phones, tag, address,
 * description and an enable flag.
 */
namespace BririRia.supply.model
{
    public class PostSupplier
    {
        public PostSupplier()
        {
        }

        public string Id
        {
            get;
            set;
        }

        public string SupplierCode
        {
            get;
            set;
        }

        public string SupplierName
        {
            get;
            set;
        }

        public string MobilePhone
        {
            get;
            set;
        }

        public string Telephone
        {
            get;
            set;
        }

        public string Tag
        {
            get;
            set;
        }

        public string Address
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so the flag can be left unset when a supplier is sent.
        /// </summary>
        public bool? EnableFlag
        {
            get;
            set;
        }
    }
}
