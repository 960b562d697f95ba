/*
 * Holds the DDL and cleanup SQL for a local database as string constants: each table has a Create
 * statement and a matching Delete, and the class runs none of them. The Create statements have no
 * IF NOT EXISTS, so each must run only against a database that lacks that table. The Delete
 * statements keep the table and remove every row. The sqlite_sequence reference and the
 * AUTOINCREMENT column tie this SQL to SQLite. There, declared sizes such as VARCHAR(64) or
 * DECIMAL(14,2) give type affinity, not enforced limits.
 */
using System;

namespace BririRia.common
{
    /// <summary>
    /// Every member is a compile-time constant, so callers receive the literal SQL text and never
    /// need an instance.
    /// </summary>
    public class SQL
    {
        /// <summary>
        /// Shared audit columns: a free-text description, a creation DATETIME alongside a BIGINT
        /// timestamp, and the creating user.
        /// </summary>
        private const String BaseCreate = "`description` VARCHAR(256),`created_time` DATETIME,`created_timestamp` BIGINT(20),`created_user` VARCHAR(64)";
        /// <summary>
        /// Adds to the BaseCreate columns a required document_type, rejection time, user and
        /// reason, order_prop defaulting to 1, and modified and recorded times. The same column
        /// list is written out at the end of PendingSaleCreate.
        /// </summary>
        private const String OrderBaseCreate = "`description` VARCHAR(256),`created_time` DATETIME,`created_timestamp` BIGINT(20),`created_user` VARCHAR(64),`document_type` VARCHAR(10) NOT NULL,`rejected_time` DATETIME,`rejected_user` VARCHAR(64),`rejected_description` VARCHAR(256),`order_prop` TINYINT(1) DEFAULT 1,`modified_time` DATETIME,`recorded_time` DATETIME";

        // 系统参数
        public const String SystemParamCreate = "CREATE TABLE t_system_param(`key` VARCHAR(64) NOT NULL,`value` VARCHAR(128),PRIMARY KEY(key));";
        /// <summary>
        /// t_system_param is a key/value store whose primary key on key allows one row per key, so
        /// inserting an existing key fails. This DELETE clears every parameter but keeps the table.
        /// </summary>
        public const String SystemParamDelete = "DELETE FROM t_system_param";

        // 租户配置
        public const String TenantConfigCreate = "CREATE TABLE t_tenant_config(`key` VARCHAR(64) NOT NULL,`value` VARCHAR(128),PRIMARY KEY(key));";
        /// <summary>
        /// Tenant configuration uses the same key/value shape as t_system_param, in its own table,
        /// with values declared up to 128 characters.
        /// </summary>
        public const String TenantConfigDelete = "DELETE FROM t_tenant_config";

        // 租户信息
        public const String TenantInfoCreate = "CREATE TABLE t_tenant_info(`tenant_id` BIGINT(20) NOT NULL,`username` VARCHAR(64) NOT NULL,`tenant_name` VARCHAR(64),`mobile_phone` VARCHAR(20),`tel_phone` VARCHAR(20),`qq` VARCHAR(20),`email` VARCHAR(128),`first_address` VARCHAR(64),`second_address` VARCHAR(64),`third_address` VARCHAR(64),`fourth_address` VARCHAR(128),`address` VARCHAR(128),`industry` VARCHAR(64),`personal_alipay_code_link` VARCHAR(128),`personal_wechat_code_link` VARCHAR(128),`personal_ylk_code_link` VARCHAR(128),`wm_link_code` TINYINT,`open_id` VARCHAR(64),`wxacode_url` VARCHAR(128), PRIMARY KEY (`tenant_id`));";
        /// <summary>
        /// t_tenant_info is keyed by the numeric tenant_id, so it holds one row per tenant.
        /// username is the only other required column.
        /// </summary>
        public const String TenantInfoDelete = "DELETE FROM t_tenant_info";

        // 商品
        public const String ProductCreate = "CREATE TABLE t_product(`id` VARCHAR(64) NOT NULL,`px` INTEGER(3),`product_code` VARCHAR(64),`product_name` VARCHAR(64) NOT NULL,`product_package_id` VARCHAR(64),`product_type_id` VARCHAR(64),`pinyin` VARCHAR(64),`produce_address` VARCHAR(128),`product_spec` VARCHAR(64),`package_price` DECIMAL(14,2) NOT NULL DEFAULT 0,`weight_price` DECIMAL(14,2) NOT NULL DEFAULT 0,`unpack_price` DECIMAL(14,2) NOT NULL DEFAULT 0,`sale_mode` TINYINT(1) NOT NULL DEFAULT 0,`supply_mode` TINYINT(1) NOT NULL DEFAULT 0,`inventory_count` DECIMAL(14, 1) NOT NULL DEFAULT 0,`inventory_weight` DECIMAL(14, 1) NOT NULL DEFAULT 0,`max_inventory_count` INTEGER(12),`min_inventory_count` INTEGER(12),`last_supply_price` DECIMAL(14,2),`image_name` VARCHAR(128),`enable_flag` TINYINT(1) default 1,`enable_unpack` TINYINT(1) NOT NULL default 0,`unpack_mode` TINYINT(2) NOT NULL default 0,`unpack_spec` DECIMAL(14, 1) NOT NULL default 0,`unpack_inventory` DECIMAL(14, 1) NOT NULL default 0,`enable_peel` TINYINT(1) NOT NULL default 0,`enable_basket` TINYINT(1) NOT NULL default 0,`unit_peel_weight` DECIMAL(14, 1),`unit_basket_price` DECIMAL(14, 2),`enable_extra` TINYINT(1) NOT NULL default 0,`extra_price` DECIMAL(14, 2) NOT NULL default 0,PRIMARY KEY (`id`));";
        /// <summary>
        /// In t_product every NOT NULL column except id and product_name has a default, so an
        /// insert naming only those two is accepted. Prices, inventory, unpack settings and the
        /// peel, basket and extra switches then start at 0, and enable_flag starts at 1. max/min
        /// inventory, last_supply_price, unit_peel_weight and unit_basket_price stay NULL.
        /// </summary>
        public const String ProductDelete = "DELETE FROM t_product";

        // 商品类型
        public const String ProductTypeCreate = "CREATE TABLE t_product_type(`id` VARCHAR(64) NOT NULL,`product_type_name` VARCHAR(64) NOT NULL,`px` INTEGER(3),PRIMARY KEY (`id`));";
        /// <summary>
        /// t_product stores product_type_id as text with no declared foreign key, so clearing
        /// product types leaves those ids in t_product unchanged.
        /// </summary>
        public const String ProductTypeDelete = "DELETE FROM t_product_type";

        // 商品产地
        public const String ProductPackageCreate = "CREATE TABLE t_product_package(`id` VARCHAR(64) NOT NULL,`product_package_name` VARCHAR(64) NOT NULL,PRIMARY KEY (`id`));";
        /// <summary>
        /// product_package_id in t_product is likewise plain text, and emptying this table does not
        /// touch products that refer to it.
        /// </summary>
        public const String ProductPackageDelete = "DELETE FROM t_product_package";

        // 员工
        public const String EmployeeCreate = "CREATE TABLE t_employee(`id` VARCHAR(64) NOT NULL,`employee_code` VARCHAR(64),`employee_name` VARCHAR(64) NOT NULL,`password` VARCHAR(64),`mobile_phone` VARCHAR(20),`permission` VARCHAR(256),`enable_flag` TINYINT(1) default 1,PRIMARY KEY(id));";
        /// <summary>
        /// t_employee requires only id and employee_name. permission is a single text column of up
        /// to 256 characters, and enable_flag defaults to 1.
        /// </summary>
        public const String EmployeeDelete = "DELETE FROM t_employee";

        // 会员
        public const String VipCreate = "CREATE TABLE t_vip(`id` VARCHAR(64) NOT NULL,`px` INTEGER(3),`vip_code` VARCHAR(64),`vip_name` VARCHAR(64) NOT NULL,`pinyin` VARCHAR(64),`mobile_phone` VARCHAR(16),`account_balance` DECIMAL(14,2) NOT NULL DEFAULT 0,`tag` VARCHAR(64),`wechat` VARCHAR(32),`qq` VARCHAR(20),`address` VARCHAR(128),`email` VARCHAR(128),`telephone` VARCHAR(32),`last_credit_time` DATETIME,`last_bought_time` DATETIME,`last_balance_time` DATETIME,`last_balance_clear_time` DATETIME,`total_bought_money` DECIMAL(14,2) NOT NULL DEFAULT 0,`allow_credit` TINYINT(1) NOT NULL DEFAULT 0,`max_credit` DECIMAL(14,2) NOT NULL DEFAULT 0 ,`enable_flag` TINYINT(1) default 1,`created_time` DATETIME,`description` VARCHAR(256),`did_balance_clear` TINYINT(1) NOT NULL DEFAULT 1,PRIMARY KEY(id));";
        /// <summary>
        /// A new t_vip row starts with account_balance, total_bought_money and max_credit at 0,
        /// allow_credit at 0 and did_balance_clear at 1.
        /// </summary>
        public const String VipDelete = "DELETE FROM t_vip";

        // 供应商
        public const String SupplierCreate = "CREATE TABLE t_supplier(`id` VARCHAR(64) NOT NULL,`px` INTEGER(3),`supplier_code` VARCHAR(64),`supplier_name` VARCHAR(64) NOT NULL,`pinyin` VARCHAR(64),`account_balance` DECIMAL(14,2) NOT NULL DEFAULT 0,`total_supplied_money` DECIMAL(14,2) NOT NULL DEFAULT 0,`rebate` DECIMAL(14,2),`mobile_phone` VARCHAR(16),`tag` VARCHAR(64),`wechat` VARCHAR(32),`qq` VARCHAR(20),`address` VARCHAR(128),`email` VARCHAR(128),`telephone` VARCHAR(32),`last_supplied_time` DATETIME,`last_balance_clear_time` DATETIME,`last_balance_time` DATETIME,`enable_flag` TINYINT(1) default 1,`created_time` DATETIME,`description` VARCHAR(256),`did_balance_clear` TINYINT(1) NOT NULL DEFAULT 1,PRIMARY KEY(id));";
        /// <summary>
        /// t_supplier has the same balance fields as t_vip: balance and total supplied default to 0
        /// and did_balance_clear to 1. rebate is nullable with no default.
        /// </summary>
        public const String SupplierDelete = "DELETE FROM t_supplier";

        // 收支类型
        public const String SzTypeCreate = "CREATE TABLE t_sz_type(`id` VARCHAR(64) NOT NULL,`sz_type_code` VARCHAR(64),`sz_type_name` VARCHAR(64) NOT NULL,`document_type` VARCHAR(64) NOT NULL,`last_using` TINYINT NOT NULL DEFAULT 0,`enable_flag` TINYINT(1) default 1,`default_flag` TINYINT(1) default 0,`default_money` DECIMAL(14, 2) NOT NULL default 0,PRIMARY KEY (`id`))";
        /// <summary>
        /// Each t_sz_type row needs a name and a document_type. last_using and default_flag start
        /// at 0 and default_money at 0.00.
        /// </summary>
        public const String SzTypeDelete = "DELETE FROM t_sz_type";

        // 挂单 & 挂单产品
        public const String PendingSaleCreate = "CREATE TABLE t_pending_sale(`id` VARCHAR(64) NOT NULL,`sale_code` VARCHAR(64) NOT NULL,`vip_id` VARCHAR(64) NOT NULL,`vip_code` VARCHAR(64),`vip_name` VARCHAR(64),`vip_mobile_phone` VARCHAR(64),`state` TINYINT(1) NOT NULL DEFAULT 1 ,`product_count` DECIMAL(14, 1) NOT NULL DEFAULT 0,`product_weight` DECIMAL(14,1) NOT NULL DEFAULT 0,`peel_total_count` INT(10) NOT NULL DEFAULT 0,`peel_total_weight` DECIMAL(14,2) NOT NULL DEFAULT 0,`basket_total_count` INT(10) NOT NULL DEFAULT 0,`basket_total_money` DECIMAL(14,2) NOT NULL DEFAULT 0,`extra_total_count` INT(10) NOT NULL DEFAULT 0,`extra_total_money` DECIMAL(14,2) NOT NULL DEFAULT 0,`sale_money` DECIMAL(14,2) NOT NULL DEFAULT 0,`description` VARCHAR(256),`created_time` DATETIME,`created_timestamp` BIGINT(20),`created_user` VARCHAR(64),`document_type` VARCHAR(10) NOT NULL,`rejected_time` DATETIME,`rejected_user` VARCHAR(64),`rejected_description` VARCHAR(256),`order_prop` TINYINT(1) DEFAULT 1,`modified_time` DATETIME,`recorded_time` DATETIME,PRIMARY KEY(id));";
        /// <summary>
        /// A pending sale requires sale_code, vip_id and document_type. Every count, weight and
        /// money total defaults to 0, and state defaults to 1.
        /// </summary>
        public const String PendingSaleDelete = "DELETE FROM t_pending_sale";

        /// <summary>
        /// Line items refer to their pending sale through sale_id with no declared foreign key, so
        /// PendingSaleDelete leaves them in place and they need their own delete. px is required,
        /// and sale_mode and supply_mode have no default, so every insert must supply them.
        /// </summary>
        public const String PendingSaleProductCreate = "CREATE TABLE t_pending_sale_product(`id` VARCHAR(64) NOT NULL,`px` INTEGER NOT NULL,`sale_id` VARCHAR(64) NOT NULL,`state` TINYINT(1) NOT NULL DEFAULT 1 ,`product_id` VARCHAR(64) NOT NULL,`product_code` VARCHAR(64),`product_name` VARCHAR(64),`product_count` DECIMAL(14, 1) NOT NULL DEFAULT 0,`product_weight` DECIMAL(14,1) NOT NULL DEFAULT 0,`product_price` DECIMAL(14, 2) NOT NULL DEFAULT 0,`sale_money` DECIMAL(14,2) NOT NULL DEFAULT 0,`sale_mode` TINYINT(1) NOT NULL,`supply_mode` TINYINT(1) NOT NULL,`peel_flag` TINYINT(1) NOT NULL DEFAULT 0,`peel_count` INT(10) NOT NULL DEFAULT 0,`unit_peel_weight` DECIMAL(14, 2) NOT NULL DEFAULT 0,`peel_weight` DECIMAL(14,2) NOT NULL DEFAULT 0,`basket_flag` TINYINT(1) NOT NULL DEFAULT 0,`basket_count` INT(10) NOT NULL DEFAULT 0,`unit_basket_price` DECIMAL(14, 2) NOT NULL DEFAULT 0,`basket_money` DECIMAL(14,2) NOT NULL DEFAULT 0,`extra_flag` TINYINT(1) NOT NULL DEFAULT 0,`extra_count` INT(10) NOT NULL DEFAULT 0,`extra_price` DECIMAL(14, 2) NOT NULL DEFAULT 0,`extra_money` DECIMAL(14,2) NOT NULL DEFAULT 0,`unpack_flag` TINYINT(1) NOT NULL DEFAULT 0,`unpack_mode` TINYINT(2) NOT NULL DEFAULT 0,`unpack_count` DECIMAL(14, 1) NOT NULL DEFAULT 0,PRIMARY KEY(id));";
        public const String PendingSaleProductDelete = "DELETE FROM t_pending_sale_product";

        // 电商订单
        public const String NoticeOrderCreate = "CREATE TABLE t_notice_order(`id` VARCHAR(64) NOT NULL ,`order_code` VARCHAR(64),`vip_id` VARCHAR(64),`device` VARCHAR(64),`nick_name` VARCHAR(64) ,`alias_name` VARCHAR(64) ,`state` TINYINT(1) NOT NULL DEFAULT 1,`product_count` decimal(14, 1) NOT NULL DEFAULT 0,`address` VARCHAR(256),`description` VARCHAR(256),`created_time` DATETIME,`created_timestamp` BIGINT(20),`created_user` VARCHAR(64),PRIMARY KEY(id));";
        /// <summary>
        /// A notice order needs only its id; state defaults to 1 and product_count to 0. Its
        /// details link back through order_id with no declared foreign key, so clearing both tables
        /// needs both Delete statements.
        /// </summary>
        public const String NoticeOrderDelete = "DELETE FROM t_notice_order";

        // 电商订单详情
        public const String NoticeOrderDetailCreate = "CREATE TABLE t_notice_order_detail(`id` VARCHAR(64) NOT NULL,`px` INTEGER,`order_id` VARCHAR(64) NOT NULL,`product_name` VARCHAR(64) NOT NULL,`product_count` DECIMAL(14, 1) NOT NULL,`product_price` DECIMAL(14,2),`product_sale_mode` TINYINT(1) NOT NULL,PRIMARY KEY(id));";
        /// <summary>
        /// Each detail row must give order_id, product_name, product_count and product_sale_mode.
        /// px and product_price are nullable.
        /// </summary>
        public const String NoticeOrderDetailDelete = "DELETE FROM t_notice_order_detail";

        // 班次
        public const string ShiftCreate = "CREATE TABLE t_shift(`id` VARCHAR(64) NOT NULL,`on_duty_time` DATETIME NOT NULL,`off_duty_time` DATETIME NOT NULL,`created_user` VARCHAR(64) NOT NULL,PRIMARY KEY (`id`));";
        /// <summary>
        /// Both duty times and created_user are NOT NULL, so a shift row can be inserted only once
        /// its off-duty time is known.
        /// </summary>
        public const string ShiftDelete = "DELETE FROM t_shift";


        // 打印配置
        public const String PrinterConfigCreate = "CREATE TABLE t_print_config(`key` VARCHAR(64) NOT NULL,`value` VARCHAR(128),PRIMARY KEY (`key`))";
        /// <summary>
        /// Printer settings use the key/value layout of t_system_param, one row per key.
        /// </summary>
        public const String PrinterConfigDelete = "DELETE FROM t_print_config";

        // 快捷便签
        public const String QuickNoteCreate = "CREATE TABLE t_quick_note(`id` INTEGER PRIMARY KEY autoincrement,`content` VARCHAR(64),`created_time` DATETIME,`created_timestamp` BIGINT(20))";
        /// <summary>
        /// Deleting every note leaves the AUTOINCREMENT counter in SQLite's sqlite_sequence
        /// untouched, so new ids keep counting from the old maximum.
        /// </summary>
        public const String QuickNoteDelete = "DELETE FROM t_quick_note";
        /// <summary>
        /// After the table is empty, removing this counter row makes the next inserted note get id
        /// 1. If rows remain in t_quick_note, SQLite continues after the largest id still present.
        /// </summary>
        public const String QuickNoteSeqDelete = "DELETE FROM sqlite_sequence WHERE name = 't_quick_note'";
    }
}
