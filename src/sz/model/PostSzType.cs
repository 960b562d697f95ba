/*
 * Plain data holders: PostSzType carries a type name and document type, and PostSz carries one
 * record's ids, description, Bd value, creation time and list of PostPay payments.
 */
using BririRia.pay.model;
using System;
using System.Collections.Generic;

namespace BririRia.sz.model
{
    public class PostSzType
    {
        public string SzTypeName { get; set; }
        public string DocumentType { get; set; }
    }

    public class PostSz
    {
        public string Id { get; set; }
        public string SzTypeId { get; set; }
        public string DocumentType { get; set; }
        public string Description { get; set; }
        public byte? Bd { get; set; }
        public DateTime? CreatedTime { get; set; }
        public List<PostPay> PayList { get; set; }
    }
}
