using BririRia.pay.model;
using System;
using System.Collections.Generic;

namespace BririRia.supply.model
{
    /// <summary>
    /// Upload payload for a supply document. It can nest child documents, payments and product
    /// lines, so one post can carry a whole batch.
    /// </summary>
    public class PostSupply
    {
        public PostSupply()
        {
        }

        public byte? Bd
        {
            get;
            set;
        }

        public string Id
        {
            get;
            set;
        }

        public string SupplierId
        {
            get;
            set;
        }

        public string DocumentType
        {
            get;
            set;
        }

        public string CarNo
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public DateTime? CreatedTime
        {
            get;
            set;
        }

        public decimal? TotalMoney
        {
            get;
            set;
        }

        public decimal? RealMoney
        {
            get;
            set;
        }

        public decimal? MlMoney
        {
            get;
            set;
        }

        /// <summary>
        /// St and Et are kept as longs, apart from the DateTime CreatedTime; their meaning is not
        /// set here.
        /// </summary>
        public long? St
        {
            get;
            set;
        }

        public long? Et
        {
            get;
            set;
        }

        public List<PostSupply> SupplyList { get; set; }

        public List<PostPay> PayList { get; set; }

        public List<PostSupplyProduct> ProductList
        {
            get;
            set;
        }
    }

    /// <summary>
    /// One product line of a posted supply document. Every field is nullable, so values left unset
    /// can be omitted from the payload.
    /// </summary>
    public class PostSupplyProduct
    {
        public PostSupplyProduct()
        {
        }

        public string ProductId
        {
            get;
            set;
        }

        public decimal? ProductCount
        {
            get;
            set;
        }

        public decimal? SupplyPrice
        {
            get;
            set;
        }

        public decimal? SupplyWeight
        {
            get;
            set;
        }

        public int? SupplyMode
        {
            get;
            set;
        }
    }
}
