/*
 * Maps one row of t_sz_type through ByTable attributes, with id as the primary key. SyncService
 * inserts, updates and deletes these rows from server data, and SzService queries them by
 * document_type, enable_flag and default_flag.
 */
using BririRia.common.annotation;
using BririRia.common.model;
using System;

namespace BririRia.sz.model
{

    [ByTable(Table = "t_sz_type")]
    public class SzType : EnableEntityBaseModel
    {
        // 主键
        [ByTable(Column = "id", PrimaryKey = true)]
        public string Id { get; set; }
        // 收支类型编号
        [ByTable(Column = "sz_type_code")]
        public string SzTypeCode { get; set; }
        // 收支类型名称
        [ByTable(Column = "sz_type_name")]
        public string SzTypeName { get; set; }
        // Q-期初，ZC-支出，SR-收入，SK-收款，TH-退货，LX-退回类型 HYXSZC-售卡
        [ByTable(Column = "document_type")]
        public string DocumentType { get; set; }
        // 是否默认类型(当document_type为SZ时) 1默认类型 0不是
        [ByTable(Column = "default_flag")]
        public byte? DefaultFlag { get; set; }
        // 默认售卡金额
        [ByTable(Column = "default_money")]
        public Decimal? DefaultMoney { get; set; }
    }
}
