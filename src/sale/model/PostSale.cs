using System;
using System.Collections.Generic;
using BririRia.pay.model;

namespace BririRia.sale.model
{
    /// <summary>
    /// A member document posted to /tenant/sales: a settlement, refund or debt, with the sales
    /// it settles in SaleList and the time range they were chosen from.
    /// </summary>
    public class PostSale
    {
        public string Id { get; set; }

        public string VipId { get; set; }

        public string DocumentType { get; set; }

        public string Description { get; set; }

        public byte? Bd { get; set; }

        public DateTime? CreatedTime { get; set; }

        public long? St { get; set; }

        public long? Et { get; set; }

        public List<PostSale> SaleList { get; set; }

        public List<PostPay> PayList { get; set; }
    }
}
