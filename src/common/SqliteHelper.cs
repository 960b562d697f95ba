/*
 * Maps model objects marked with ByTable attributes to rows of a local SQLite file in the
 * application's base directory, and creates or empties that file's schema. A single lazily created
 * instance holds the connection string, and every public operation opens its own connection, runs
 * its statements and disposes the connection. Insert, Update and Delete reflect over the type and
 * property attributes to build one parameterized statement per object; a List<T> argument is split
 * into items that run one by one through ExecWithoutTransaction. InsertOrUpdate first counts rows
 * with the same key values and then picks update or insert. Query runs caller-supplied SQL and
 * copies named result columns into new T instances by converting each text value to the property's
 * type. SQLite errors are logged through App.log and become 0, null or partial results instead of
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using BririRia.app;
using BririRia.common.annotation;
using BririRia.system.model;

namespace BririRia.common
{
    /// <summary>
    /// No connection is shared between calls: each method creates a fresh SQLiteConnection, so the
    /// background Task.Run inserts and calls from other threads each work on a connection of their
    /// own.
    /// </summary>
    class SqliteHelper
    {
        /// <summary>
        /// Private, so Instance is the only way to reach the helper; both fields name the same
        /// database file, one as an ADO.NET connection string and one as a plain path for
        /// File.Exists and CreateFile.
        /// </summary>
        private SqliteHelper()
        {
            conStr = "Data Source=" + AppDomain.CurrentDomain.BaseDirectory + "LorveLia.db";
            // dbPath is static but assigned in this instance constructor, so it holds a value only
            // after Instance has built the object; Init, being an instance method, always runs
            // after that.
            dbPath = AppDomain.CurrentDomain.BaseDirectory + "LorveLia.db";
        }

        /// <summary>
        /// Set on the first read of Instance and never replaced afterwards.
        /// </summary>
        private static SqliteHelper _instance = null;
        /// <summary>
        /// Lock object that guards the one-time construction in Instance.
        /// </summary>
        private static object o = new object();
        public static SqliteHelper Instance {
            get {
                // The outer check skips the lock once the instance exists; the inner check under
                // the lock stops two threads that both saw null from each constructing a helper.
                if(_instance == null) {
                    lock(o) {
                        if (_instance == null)
                        {
                            _instance = new SqliteHelper();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Handed to every new SQLiteConnection in this class.
        /// </summary>
        private readonly string conStr;
        private static string dbPath;

        /// <summary>
        /// 初始化数据表
        /// </summary>
        public void Init()
        {
            // Schema creation happens only when the file is absent: an existing file, even one
            // lacking some of these tables, is left as it is and no inner_version row is written.
            if (File.Exists(dbPath)) return;

            // CreateFile produces an empty database file so the CREATE TABLE statements below have
            // a target.
            SQLiteConnection.CreateFile(dbPath);

            // One entry per CREATE TABLE statement, run in list order; every entry sets only Sql,
            // so none carries parameters.
            List<TransModel> lists = new List<TransModel>();

            // 系统参数
            lists.Add(new TransModel
            {
                Sql = @"CREATE TABLE t_system_param(
                            `key` VARCHAR(64) NOT NULL,
                            `value` VARCHAR(128),
                        PRIMARY KEY(key));"
            }); 
            // 租户参数
            lists.Add(new TransModel
            {
                Sql = @"CREATE TABLE t_tenant_config(
                            `key` VARCHAR(64) NOT NULL,
                            `value` VARCHAR(128),
                        PRIMARY KEY(key));"
            });
            // 租户信息
            lists.Add(new TransModel
            {
                Sql = @"CREATE TABLE t_tenant_info(
                            `tenant_id` BIGINT(20) NOT NULL,
                            `username` VARCHAR(64) NOT NULL,
                            `tenant_name` VARCHAR(64),
                            `mobile_phone` VARCHAR(20),
                            `tel_phone` VARCHAR(20),
                            `qq` VARCHAR(20),
                            `email` VARCHAR(128),
                            `first_address` VARCHAR(64),
                            `second_address` VARCHAR(64),
                            `third_address` VARCHAR(64),
                            `fourth_address` VARCHAR(128),
                            `address` VARCHAR(128),
                            `industry` VARCHAR(64),
                            `personal_alipay_code_link` VARCHAR(128),
                            `personal_wechat_code_link` VARCHAR(128),
                            `personal_ylk_code_link` VARCHAR(128),
                            `wm_link_code` TINYINT,
                            `open_id` VARCHAR(64),
                            `wxacode_url` VARCHAR(128),
                        PRIMARY KEY (`tenant_id`));"
            });
            // 操作员账户
            lists.Add(new TransModel
            {
                Sql = @"CREATE TABLE t_employee(
                            `id` VARCHAR(64) NOT NULL,
                            `employee_code` VARCHAR(64),
                            `employee_name` VARCHAR(64) NOT NULL,
                            `password` VARCHAR(64),
                            `mobile_phone` VARCHAR(20),
                            `permission`  VARCHAR(256),
                            `enable_flag` TINYINT(1) default 1,
                        PRIMARY KEY(id));"
            }); 
            // 商品
            lists.Add(new TransModel
            {
                Sql = @"CREATE TABLE t_product(
                            `id` VARCHAR(64) NOT NULL,
                            `px` INTEGER(3),
                            `product_code` VARCHAR(64),
                            `product_name` VARCHAR(64) NOT NULL,
                            `product_package_id` VARCHAR(64),
                            `product_type_id` VARCHAR(64),
                            `pinyin` VARCHAR(64),
                            `produce_address` VARCHAR(128),
                            `product_spec` VARCHAR(64),
                            `package_price` DECIMAL(14,2) NOT NULL DEFAULT 0,
                            `weight_price` DECIMAL(14,2) NOT NULL DEFAULT 0,
                            `unpack_price` DECIMAL(14,2) NOT NULL DEFAULT 0,
                            `sale_mode` TINYINT(1) NOT NULL DEFAULT 0,
                            `supply_mode` TINYINT(1) NOT NULL DEFAULT 0,
                            `inventory_count` DECIMAL(14, 1) NOT NULL DEFAULT 0,
                            `inventory_weight` DECIMAL(14, 1) NOT NULL DEFAULT 0,
                            `max_inventory_count` INTEGER(12),
                            `min_inventory_count` INTEGER(12),
                            `last_supply_price` DECIMAL(14,2),
                            `image_name` VARCHAR(128),
                            `enable_flag` TINYINT(1) default 1,
                            `enable_unpack` TINYINT(1) NOT NULL default 0,
                            `unpack_mode` TINYINT(2) NOT NULL default 0,
                            `unpack_spec` DECIMAL(14, 1) NOT NULL default 0,
                            `unpack_inventory` DECIMAL(14, 1) NOT NULL default 0,
                            `enable_peel` TINYINT(1) NOT NULL default 0,
                            `enable_basket` TINYINT(1) NOT NULL default 0,
                            `unit_peel_weight` DECIMAL(14, 1),
                            `unit_basket_price` DECIMAL(14, 2),
                            `enable_extra` TINYINT(1) NOT NULL default 0,
                            `extra_price` DECIMAL(14, 2) NOT NULL default 0,
                        PRIMARY KEY (`id`));"
            });
            // 商品类型
            lists.Add(new TransModel
            {
                Sql = @"CREATE TABLE t_product_type(
                            `id` VARCHAR(64) NOT NULL,
                            `product_type_name` VARCHAR(64) NOT NULL,
                            `px` INTEGER(3),
                        PRIMARY KEY (`id`));"
            }); 
            // 商品包装
            lists.Add(new TransModel
            {
                Sql = @"CREATE TABLE t_product_package(
                            `id` VARCHAR(64) NOT NULL,
                            `product_package_name` VARCHAR(64) NOT NULL,
                        PRIMARY KEY (`id`));"
            });
            // 会员
            lists.Add(new TransModel
            {
                Sql = @"CREATE TABLE t_vip(
                            `id` VARCHAR(64) NOT NULL,
                            `px` INTEGER(3),
                            `vip_code` VARCHAR(64),
                            `vip_name` VARCHAR(64) NOT NULL,
                            `pinyin` VARCHAR(64),
                            `mobile_phone` VARCHAR(16),
                            `account_balance` DECIMAL(14,2) NOT NULL DEFAULT 0,
                            `tag` VARCHAR(64),
                            `wechat` VARCHAR(32),
                            `qq` VARCHAR(20),
                            `address` VARCHAR(128),
                            `email` VARCHAR(128),
                            `telephone` VARCHAR(32),
                            `last_credit_time` DATETIME,
                            `last_bought_time` DATETIME,
                            `last_balance_time` DATETIME,
                            `last_balance_clear_time` DATETIME,
                            `total_bought_money` DECIMAL(14,2) NOT NULL DEFAULT 0,
                            `allow_credit` TINYINT(1) NOT NULL DEFAULT 0,
                            `max_credit` DECIMAL(14,2) NOT NULL DEFAULT 0 ,
                            `enable_flag` TINYINT(1) default 1,
                            `created_time` DATETIME,
                            `description` VARCHAR(256),
                            `did_balance_clear` TINYINT(1) NOT NULL DEFAULT 1,
                        PRIMARY KEY(id));"
            });
            // 供应商
            lists.Add(new TransModel
            {
                Sql = @"CREATE TABLE t_supplier(
                            `id` VARCHAR(64) NOT NULL,
                            `px` INTEGER(3),
                            `supplier_code` VARCHAR(64),
                            `supplier_name` VARCHAR(64) NOT NULL,
                            `pinyin` VARCHAR(64),
                            `account_balance` DECIMAL(14,2) NOT NULL DEFAULT 0,
                            `total_supplied_money` DECIMAL(14,2) NOT NULL DEFAULT 0,
                            `rebate` DECIMAL(14,2),
                            `mobile_phone` VARCHAR(16),
                            `tag` VARCHAR(64),
                            `wechat` VARCHAR(32),
                            `qq` VARCHAR(20),
                            `address` VARCHAR(128),
                            `email` VARCHAR(128),
                            `telephone` VARCHAR(32),
                            `last_supplied_time` DATETIME,
                            `last_balance_clear_time` DATETIME,
                            `last_balance_time` DATETIME,
                            `enable_flag` TINYINT(1) default 1,
                            `created_time` DATETIME,
                            `description` VARCHAR(256),
                            `did_balance_clear` TINYINT(1) NOT NULL DEFAULT 1,
                        PRIMARY KEY(id));"
            });
            // 销售/退货 单据
            lists.Add(new TransModel
            {
                Sql = @"CREATE TABLE t_pending_sale(
                            `id` VARCHAR(64) NOT NULL,
                            `sale_code` VARCHAR(64) NOT NULL,
                            `vip_id` VARCHAR(64) NOT NULL,
                            `vip_code` VARCHAR(64),
                            `vip_name` VARCHAR(64),
                            `vip_mobile_phone` VARCHAR(64),
                            `state` TINYINT(1) NOT NULL DEFAULT 1 ,
                            `product_count` DECIMAL(14, 1) NOT NULL DEFAULT 0,
                            `product_weight` DECIMAL(14,1) NOT NULL DEFAULT 0,
                            `peel_total_count` INT(10) NOT NULL DEFAULT 0,
                            `peel_total_weight` DECIMAL(14,2) NOT NULL DEFAULT 0,
                            `basket_total_count` INT(10) NOT NULL DEFAULT 0,
                            `basket_total_money` DECIMAL(14,2) NOT NULL DEFAULT 0,
                            `extra_total_count` INT(10) NOT NULL DEFAULT 0,
                            `extra_total_money` DECIMAL(14,2) NOT NULL DEFAULT 0,
                            `sale_money` DECIMAL(14,2) NOT NULL DEFAULT 0,
                            `description` VARCHAR(256),
                            `created_time` DATETIME,
                            `created_timestamp` BIGINT(20),
                            `created_user` VARCHAR(64),
                            `document_type` VARCHAR(10) NOT NULL,
                            `rejected_time` DATETIME,
                            `rejected_user` VARCHAR(64),
                            `rejected_description` VARCHAR(256),
                            `order_prop` TINYINT(1) DEFAULT 1,
                            `modified_time` DATETIME,
                            `recorded_time` DATETIME,
                        PRIMARY KEY(id));"
            });
            // 销售/退货 单据明细
            lists.Add(new TransModel
            {
                Sql = @"CREATE TABLE t_pending_sale_product(
                            `id` VARCHAR(64) NOT NULL,
                            `px` INTEGER NOT NULL,
                            `sale_id` VARCHAR(64) NOT NULL,
                            `state` TINYINT(1) NOT NULL DEFAULT 1 ,
                            `product_id` VARCHAR(64) NOT NULL,
                            `product_code` VARCHAR(64),
                            `product_name` VARCHAR(64),
                            `product_count` DECIMAL(14, 1) NOT NULL DEFAULT 0,
                            `product_weight` DECIMAL(14,1) NOT NULL DEFAULT 0,
                            `product_price` DECIMAL(14, 2) NOT NULL DEFAULT 0,
                            `sale_money` DECIMAL(14,2) NOT NULL DEFAULT 0,
                            `sale_mode` TINYINT(1) NOT NULL,
                            `supply_mode` TINYINT(1) NOT NULL,
                            `peel_flag` TINYINT(1) NOT NULL  DEFAULT 0,
                            `peel_count` INT(10) NOT NULL DEFAULT 0,
                            `unit_peel_weight` DECIMAL(14, 2) NOT NULL DEFAULT 0,
                            `peel_weight` DECIMAL(14,2) NOT NULL DEFAULT 0,
                            `basket_flag` TINYINT(1) NOT NULL  DEFAULT 0,
                            `basket_count` INT(10) NOT NULL DEFAULT 0,
                            `unit_basket_price` DECIMAL(14, 2) NOT NULL DEFAULT 0,
                            `basket_money` DECIMAL(14,2) NOT NULL DEFAULT 0,
                            `extra_flag` TINYINT(1) NOT NULL default 0 ,
                            `extra_count` INT(10) NOT NULL DEFAULT 0,
                            `extra_price` DECIMAL(14, 2) NOT NULL DEFAULT 0,
                            `extra_money` DECIMAL(14,2) NOT NULL DEFAULT 0,
                            `unpack_flag` TINYINT(1) NOT NULL  DEFAULT 0,
                            `unpack_mode` TINYINT(2) NOT NULL DEFAULT 0,
                            `unpack_count` DECIMAL(14, 1) NOT NULL DEFAULT 0,
                        PRIMARY KEY(id));"
            });
            // 收支类型
            lists.Add(new TransModel
            {
                Sql = @"CREATE TABLE t_sz_type(
                            `id` VARCHAR(64) NOT NULL,
                            `sz_type_code` VARCHAR(64),
                            `sz_type_name` VARCHAR(64) NOT NULL,
                            `document_type` VARCHAR(64) NOT NULL,
                            `last_using` TINYINT NOT NULL DEFAULT 0,
                            `enable_flag` TINYINT(1) default 1,
                            `default_flag` TINYINT(1) default 0,
                            `default_money` DECIMAL(14, 2) NOT NULL default 0,
                        PRIMARY KEY (`id`))"
            });
            // 班次信息
            lists.Add(new TransModel
            {
                Sql = @"CREATE TABLE t_shift(
                            `id` VARCHAR(64) NOT NULL,
                            `on_duty_time` DATETIME NOT NULL,
                            `off_duty_time` DATETIME NOT NULL,
                            `created_user` VARCHAR(64) NOT NULL,
                        PRIMARY KEY (`id`));"
            });
            // 打印机配置
            lists.Add(new TransModel
            {
                Sql = @"CREATE TABLE t_print_config(
                            `key` VARCHAR(64) NOT NULL,
                            `value` VARCHAR(128),
                        PRIMARY KEY (`key`))"
            });
            // 客户端小程序订单主表
            lists.Add(new TransModel
            {
                Sql = @"CREATE TABLE t_notice_order(
                            `id` VARCHAR(64) NOT NULL ,
                            `order_code` VARCHAR(64),
                            `vip_id` VARCHAR(64),
                            `device` VARCHAR(64),
                            `nick_name` VARCHAR(64) ,
                            `alias_name` VARCHAR(64) ,
                            `state` TINYINT(1) NOT NULL DEFAULT 1,
                            `product_count` decimal(14, 1) NOT NULL DEFAULT 0,
                            `address` VARCHAR(256),
                            `description` VARCHAR(256),
                            `created_time` DATETIME,
                            `created_timestamp` BIGINT(20),
                            `created_user` VARCHAR(64),
                        PRIMARY KEY(id));"
            });
            // 客户端小程序订单明细表
            lists.Add(new TransModel
            {
                Sql = @"CREATE TABLE t_notice_order_detail(
                            `id` VARCHAR(64) NOT NULL,
                            `px` INTEGER,
                            `order_id` VARCHAR(64) NOT NULL,
                            `product_name` VARCHAR(64) NOT NULL,
                            `product_count` DECIMAL(14, 1) NOT NULL,
                            `product_price` DECIMAL(14,2),
                            `product_sale_mode` TINYINT(1) NOT NULL,
                        PRIMARY KEY(id));"
            });

            // 快捷开单
            lists.Add(new TransModel
            {
                Sql = @"CREATE TABLE t_quick_note(
                            `id` INTEGER PRIMARY KEY autoincrement,
                            `content` VARCHAR(64),
                            `created_time` DATETIME,
                            `created_timestamp` BIGINT(20))"
            });

            // All statements share one connection and one command, each committing on its own; a
            // statement that throws SQLiteException is skipped without logging and the rest still
            // run, while a failure to open the connection skips all of them.
            using (SQLiteConnection conn = new SQLiteConnection(conStr))
            {
                try
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        foreach (var model in lists)
                        {
                            try
                            {
                                cmd.CommandText = model.Sql;
                                // Every entry built above leaves SqLiteParameters null, so this
                                // branch adds nothing during Init.
                                if (model.SqLiteParameters != null)
                                {
                                    cmd.Parameters.AddRange(model.SqLiteParameters);
                                }
                                // After the using block ends, the method queues a background
                                // insert of inner_version with value 256 and returns without
                                // waiting for it, so callers cannot assume the row exists the
                                // moment Init returns.
                                cmd.ExecuteNonQuery();
                            }
                            catch (SQLiteException)
                            {
                            }
                        }
                    }
                }
                catch (SQLiteException)
                {
                }
            }

            // 系统参数
            Task.Run(() =>
            {
                // 初始化默认所属内置数据库版本为 256
                Insert(new SystemParam("inner_version", "256"));
            });
        }

        /// <summary>
        /// 清空全部数据
        /// </summary>
        /// <returns></returns>
        public int DropAllData()
        {
            // One DELETE per table that Init creates, in the same order; the tables stay in place
            // and only their rows go.
            List <TransModel> lists = new List<TransModel>();
            // Emptying t_system_param also removes inner_version, which is why the method queues
            // its re-insert after the deletes.
            lists.Add(new TransModel
            {
                Sql = "DELETE FROM t_system_param"
            });
            // 租户参数
            lists.Add(new TransModel
            {
                Sql = "DELETE FROM t_tenant_config"
            });
            // 租户信息
            lists.Add(new TransModel
            {
                Sql = "DELETE FROM t_tenant_info"
            });
            // 操作员账户
            lists.Add(new TransModel
            {
                Sql = "DELETE FROM t_employee"
            });
            // 商品
            lists.Add(new TransModel
            {
                Sql = "DELETE FROM t_product"
            });
            // 商品类型
            lists.Add(new TransModel
            {
                Sql = "DELETE FROM t_product_type"
            });
            // 商品包装
            lists.Add(new TransModel
            {
                Sql = "DELETE FROM t_product_package"
            });
            // 会员
            lists.Add(new TransModel
            {
                Sql = "DELETE FROM t_vip"
            });
            // 供应商
            lists.Add(new TransModel
            {
                Sql = "DELETE FROM t_supplier"
            });
            // 销售/退货 单据
            lists.Add(new TransModel
            {
                Sql = "DELETE FROM t_pending_sale"
            });
            // 销售/退货 单据明细
            lists.Add(new TransModel
            {
                Sql = "DELETE FROM t_pending_sale_product"
            });
            // 收支类型
            lists.Add(new TransModel
            {
                Sql = "DELETE FROM t_sz_type"
            });
            // 班次信息
            lists.Add(new TransModel
            {
                Sql = "DELETE FROM t_shift"
            });
            // 打印机配置
            lists.Add(new TransModel
            {
                Sql = "DELETE FROM t_print_config"
            });
            // 客户端小程序订单主表
            lists.Add(new TransModel
            {
                Sql = "DELETE FROM t_notice_order"
            });
            // 客户端小程序订单明细表
            lists.Add(new TransModel
            {
                Sql = "DELETE FROM t_notice_order_detail"
            });
            // 快捷开单备注
            lists.Add(new TransModel
            {
                Sql = "DELETE FROM t_quick_note"
            });
            // 快捷开单备注 自增 重置
            lists.Add(new TransModel
            {
                Sql = "DELETE FROM sqlite_sequence WHERE name = 't_quick_note'"
            });

            // Each DELETE commits by itself, so a failure in one leaves the earlier tables emptied
            // and the later statements still run; the final statement removes t_quick_note's
            // sqlite_sequence entry so its autoincrement id starts again at 1. The count of
            // successful statements is not used.
            ExecWithoutTransaction(lists);

            // Queued only after ExecWithoutTransaction has returned, so the deletes cannot remove
            // the re-inserted row; the method returns before this insert finishes and never sees
            // its result.
            Task.Run(() =>
            {
                // 初始化默认所属内置数据库版本为 256
                Insert(new SystemParam("inner_version", "256"));
            });

            // The result is 1 whatever happened to the individual DELETE statements.
            return 1;
        }

        /// <summary>
        /// 插入
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int Insert(object obj)
        {
            // A null argument inserts nothing and returns 0.
            if (obj == null) return 0;

            // Only a closed generic List<> counts as a batch; arrays and other collections go to
            // the single-object path.
            if (obj.GetType().IsGenericType
                && obj.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                System.Collections.IEnumerable ie = (System.Collections.IEnumerable)obj;
                // Items are copied into a List<object> so the generic overload can take a list of
                // any element type without knowing T.
                var list = ie.Cast<object>().ToList();
                return Insert<object>(list);
            }
            else
            {
                // GenerateInsertSql returns null when no mapped property has a non-null value, and
                // then nothing runs and 0 is returned; otherwise the result is the affected-row
                // count, or 0 after a logged SQLite error.
                var arrSql = GenerateInsertSql(obj);
                if (arrSql == null) return 0;
                return ExecuteNonQuery((string)arrSql[0], (SQLiteParameter[])arrSql[1]);
            }
        }
        /// <summary>
        /// Each item must be non-null, since the generator calls GetType on it; items that yield no
        /// statement are dropped. The return value counts statements that ran without a
        /// SQLiteException, not rows affected: three items where one has only null values give 2.
        /// </summary>
        public int Insert<T>(List<T> list)
        {
            if (list == null || list.Count == 0) {
                return 0;
            }
            List<TransModel> tmList = new List<TransModel>();
            foreach (T item in list)
            {
                object[] arrSql = GenerateInsertSql(item);
                if (arrSql != null)
                {
                    var model = new TransModel()
                    {
                        Sql = (string)arrSql[0],
                        SqLiteParameters = (SQLiteParameter[])arrSql[1]
                    };
                    tmList.Add(model);
                }
            }
            return ExecWithoutTransaction(tmList);
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public int Update<T>(List<T> list)
        {
            if (list == null || list.Count == 0)
            {
                return 0;
            }
            // Items whose key is null, whose type has no key column, or that have no non-null
            // value to set produce no statement and are passed over without any log entry.
            List<TransModel> tmList = new List<TransModel>();
            foreach (T item in list)
            {
                object[] arrSql = GenerateUpdateSql(item);
                if (arrSql != null)
                {
                    var model = new TransModel()
                    {
                        Sql = (string)arrSql[0],
                        SqLiteParameters = (SQLiteParameter[])arrSql[1]
                    };
                    tmList.Add(model);
                }
            }
            return ExecWithoutTransaction(tmList);
        }
        /// <summary>
        /// Same dispatch as Insert(object): a List&lt;&gt; is split into items, anything else is
        /// treated as one record.
        /// </summary>
        public int Update(object obj)
        {
            if (obj == null) return 0;

            if (obj.GetType().IsGenericType
                && obj.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                System.Collections.IEnumerable ie = (System.Collections.IEnumerable)obj;
                var list = ie.Cast<object>().ToList();
                return Update<object>(list);
            }
            else
            {
                // Null when any key property is null, when the type has no key column, or when no
                // non-key column has a value; in those cases nothing runs and 0 is returned.
                var arrSql = GenerateUpdateSql(obj);
                if (arrSql == null) return 0;
                return ExecuteNonQuery((string)arrSql[0], (SQLiteParameter[])arrSql[1]);
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public int Delete<T>(List<T> list)
        {
            if (list == null || list.Count == 0)
            {
                return 0;
            }
            // Each item is deleted by its key values alone; its other properties play no part.
            List<TransModel> tmList = new List<TransModel>();
            foreach (T item in list)
            {
                object[] arrSql = GenerateDeleteSql(item);
                if (arrSql != null)
                {
                    var model = new TransModel()
                    {
                        Sql = (string)arrSql[0],
                        SqLiteParameters = (SQLiteParameter[])arrSql[1]
                    };
                    tmList.Add(model);
                }
            }
            return ExecWithoutTransaction(tmList);
        }
        public int Delete(object obj)
        {
            if (obj == null) return 0;

            if (obj.GetType().IsGenericType
                && obj.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                System.Collections.IEnumerable ie = (System.Collections.IEnumerable)obj;
                var list = ie.Cast<object>().ToList();
                return Delete<object>(list);
            }
            else
            {
                // Null when a key property is null or the type has no key column, so a DELETE is
                // built only with a non-empty WHERE clause.
                var arrSql = GenerateDeleteSql(obj);
                if (arrSql == null) return 0;
                return ExecuteNonQuery((string)arrSql[0], (SQLiteParameter[])arrSql[1]);
            }
        }

        /// <summary>
        /// 先查再插或先查再更新
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int InsertOrUpdate(object obj)
        {
            // A null argument does nothing and returns 0.
            if (obj == null) return 0;
            if (obj.GetType().IsGenericType
                && obj.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                System.Collections.IEnumerable ie = (System.Collections.IEnumerable)obj;
                var list = ie.Cast<object>().ToList();
                return InsertOrUpdate<object>(list);
            }
            else
            {
                // This connection only supplies the command passed to DoInsertOrUpdate; the
                // existence count and the write each open their own connection through
                // ExecuteScalar and ExecuteNonQuery.
                using (SQLiteConnection conn = new SQLiteConnection(conStr))
                {
                    try
                    {
                        conn.Open();
                        using (SQLiteCommand cmd = new SQLiteCommand(conn))
                        {
                            // The result is the affected-row count of whichever statement was
                            // chosen, or 0 when no statement could be built.
                            return DoInsertOrUpdate(obj, cmd);
                        }
                    }
                    catch (SQLiteException ex)
                    {
                        App.log.Error(ex.Message);
                        App.log.Error(ex.StackTrace);
                    }
                    return 0;
                }
            }
        }

        /// <summary>
        /// Every item gets its own check and write, so a list mixing new and stored keys produces
        /// inserts for the new ones and updates for the rest.
        /// </summary>
        public int InsertOrUpdate<T>(List<T> list)
        {
            if (list == null || list.Count == 0)
            {
                return 0;
            }
            var total = 0;
            using (SQLiteConnection conn = new SQLiteConnection(conStr))
            {
                try
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        foreach (T item in list)
                        {
                            try
                            {
                                DoInsertOrUpdate(item, cmd);
                                // total rises for each item whose call returned without throwing
                                // SQLiteException, whatever row count that call reported.
                                total++;
                            }
                            catch (SQLiteException ex)
                            {
                                App.log.Error(ex.Message);
                                App.log.Error(ex.StackTrace);
                            }
                        }
                    }
                }
                catch (SQLiteException ex)
                {
                    App.log.Error(ex.Message);
                    App.log.Error(ex.StackTrace);
                }
            }
            return total;
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <typeparam name="T">modal type</typeparam>
        /// <param name="cmdText">select sql</param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public List<T> Query<T>(string cmdText, params SQLiteParameter[] parameters)
        {
            // The property-to-column mapping is built once per call: each public property whose
            // ByTable attribute has a non-empty Column is added at the same index to both lists,
            // so byTables[j] and propertyList[j] always describe the same property.
            var type = typeof(T);

            var properties = type.GetProperties(); // 获取属性
            List<ByTable> byTables = new List<ByTable>();
            List<PropertyInfo> propertyList = new List<PropertyInfo>();

            List<T> dataList = new List<T>();

            foreach (PropertyInfo property in properties)
            {
                // 获取该属性当前的特性列表
                var attributes = property.GetCustomAttributes(false);
                // Properties without attributes are skipped here; those whose attributes include
                // no ByTable are dropped by the null check that follows.
                if(attributes.Length > 0)
                {
                    var col = FindByTable(attributes);
                    if (col != null && col.Column != "")
                    {
                        byTables.Add(col);
                        propertyList.Add(property);
                    }
                }
            }

            using (SQLiteConnection conn = new SQLiteConnection(conStr))
            {
                try
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        cmd.CommandText = cmdText;
                        // parameters must be non-null; a call that supplies no extra arguments
                        // through params passes an empty array, which is fine.
                        cmd.Parameters.AddRange(parameters);

                        // CloseConnection ties closing the connection to the reader; the using
                        // block on conn closes it in any case when the method leaves.
                        var reader = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                        while (reader.Read())
                        {
                            // T needs a public parameterless constructor, or
                            // Activator.CreateInstance<T> throws.
                            var obj = Activator.CreateInstance<T>();
                            // GetValues returns a NameValueCollection keyed by result column name
                            // with each value as a string; a mapped column missing from the result
                            // reads as null and leaves that property at its constructed default.
                            var namedValueCollection = reader.GetValues();
                            // 对于查询出来的每个字段
                            for (int j = 0, count = byTables.Count; j < count; j++)
                            {
                                // 列名
                                string columnStr = "";
                                try
                                {
                                    columnStr = namedValueCollection[byTables[j].Column];
                                    if (columnStr != null)
                                    {
                                        object newValue = null;
                                        // String properties take the text as it is, empty values
                                        // included; for any other type a blank text is skipped
                                        // before conversion, leaving the default.
                                        if (propertyList[j].PropertyType.ToString() == "System.String")
                                        {
                                            newValue = Convert.ToString(columnStr);
                                        }
                                        else
                                        {
                                            // 列值为空的情况直接跳过 不能通过数字类型进行转换
                                            if (string.IsNullOrWhiteSpace(columnStr)) continue;
                                            // The switch compares the full type name, so a
                                            // nullable property converts through the same call as
                                            // its underlying type: text "12" for a long? property
                                            // becomes the boxed long 12. Text "12.5" for an int
                                            // property makes Convert.ToInt32 throw
                                            // FormatException, which the catch below logs. A type
                                            // not listed leaves newValue null.
                                            switch (propertyList[j].PropertyType.ToString())
                                            {
                                                case "System.Int64":
                                                case "System.Nullable`1[System.Int64]":
                                                    newValue = Convert.ToInt64(columnStr);
                                                    break;
                                                case "System.Int32":
                                                case "System.Nullable`1[System.Int32]":
                                                    newValue = Convert.ToInt32(columnStr);
                                                    break;
                                                case "System.Int16":
                                                case "System.Nullable`1[System.Int16]":
                                                    newValue = Convert.ToInt16(columnStr);
                                                    break;
                                                case "System.Byte":
                                                case "System.Nullable`1[System.Byte]":
                                                    newValue = Convert.ToByte(columnStr);
                                                    break;
                                                case "System.Double":
                                                case "System.Nullable`1[System.Double]":
                                                    newValue = Convert.ToDouble(columnStr);
                                                    break;
                                                case "System.Decimal":
                                                case "System.Nullable`1[System.Decimal]":
                                                    newValue = Convert.ToDecimal(columnStr);
                                                    break;
                                                case "System.String":
                                                    newValue = Convert.ToString(columnStr);
                                                    break;
                                                case "System.DateTime":
                                                case "System.Nullable`1[System.DateTime]":
                                                    // Convert.ToDateTime parses with the current
                                                    // culture; the insert and update generators store
                                                    // DateTime values as yyyy-MM-dd HH:mm:ss text, which
                                                    // this reads back.
                                                    newValue = Convert.ToDateTime(columnStr);
                                                    break;
                                                case "System.Boolean":
                                                case "System.Nullable`1[System.Boolean]":
                                                    newValue = Convert.ToBoolean(columnStr);
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                        // 属性赋值 缺少了判断 数据库类型和声明类型必须一样 否则将出运行时错误
                                        propertyList[j].SetValue(obj, newValue);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A conversion or assignment failure is logged and affects
                                    // only that property, which keeps its default; the row is
                                    // still added with its other properties filled.
                                    App.log.Error(ex.Message);
                                    App.log.Error(ex.StackTrace);
                                }
                            }
                            dataList.Add(obj);
                        }
                    }

                }
                catch (SQLiteException ex)
                {
                    // A SQLite error while opening, executing or reading ends the loop; rows
                    // already read stay in the returned list.
                    App.log.Error(ex.Message);
                    App.log.Error(ex.StackTrace);
                }
                return dataList;
            }
        }

        /// <summary>
        /// Returns the row count SQLite reports for the statement, or 0 after logging a
        /// SQLiteException; other exception types reach the caller. A null parameter array is
        /// accepted here and simply adds nothing.
        /// </summary>
        public int ExecuteNonQuery(string cmdText, params SQLiteParameter[] paramters)
        {
            using (SQLiteConnection conn = new SQLiteConnection(conStr))
            {
                try
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        cmd.CommandText = cmdText;
                        if (paramters != null)
                        {
                            cmd.Parameters.AddRange(paramters);
                        }
                        return cmd.ExecuteNonQuery();
                    }
                }
                catch (SQLiteException ex)
                {
                    App.log.Error(ex.Message);
                    App.log.Error(ex.StackTrace);
                }
                return 0;
            }
        }

        /// <summary>
        /// Returns the first column of the first row, or null after a logged SQLiteException;
        /// parameters must be non-null because they go straight into AddRange.
        /// </summary>
        public object ExecuteScalar(string cmdText, params SQLiteParameter[] parameters)
        {
            using (SQLiteConnection conn = new SQLiteConnection(conStr))
            {
                try
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        cmd.CommandText = cmdText;
                        cmd.Parameters.AddRange(parameters);
                        return cmd.ExecuteScalar();
                    }
                }
                catch (SQLiteException ex)
                {
                    // 禁止再次抛出异常 应用将直接终止
                    App.log.Error(ex.Message);
                    App.log.Error(ex.StackTrace);
                }
                return null;
            }
        }

        /// <summary>
        /// Runs each model's statement on one connection and command without an enclosing
        /// transaction, so each commits by itself and earlier ones stay applied when a later one
        /// fails. A failed statement is logged and skipped; three inserts where the second breaks a
        /// primary key return 2.
        /// </summary>
        private int ExecWithoutTransaction(List<TransModel> models)
        {
            int total = 0;
            using (SQLiteConnection conn = new SQLiteConnection(conStr))
            {
                try
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        foreach (var model in models)
                        {
                            try
                            {
                                cmd.CommandText = model.Sql;
                                if (model.SqLiteParameters != null)
                                {
                                    cmd.Parameters.AddRange(model.SqLiteParameters);
                                }
                                cmd.ExecuteNonQuery();
                                total++;
                            }
                            catch (SQLiteException ex)
                            {
                                App.log.Error(ex.Message);
                                App.log.Error(ex.StackTrace);
                            }
                        }
                    }
                }
                catch (SQLiteException ex)
                {
                    App.log.Error(ex.Message);
                    App.log.Error(ex.StackTrace);
                }
            }
            return total;
        }

        /// <summary>
        /// 生成插入语句
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private object[] GenerateInsertSql(object obj)
        {
            // Returns a two-element array holding the INSERT text and its SQLiteParameter[], or
            // null when no column would be written.
            string cols = "";
            string args = "";
            Type type = obj.GetType();
            // 获取属性
            var properties = type.GetProperties(); // 获取属性
            // The object's type must carry a ByTable attribute naming the table, since FindByTable
            // returns null otherwise and reading Table then throws NullReferenceException.
            string TableName = FindByTable(type.GetCustomAttributes(false)).Table;

            int count = 0;
            List<SQLiteParameter> parameterList = new List<SQLiteParameter>();
            foreach (PropertyInfo property in properties)
            {
                // 获取该属性当前的特性列表
                object[] attributes = property.GetCustomAttributes(false);
                if (attributes.Length > 0)
                {
                    var col = FindByTable(attributes);
                    // Properties without a ByTable attribute, or whose attribute sets IgnoreAdd,
                    // never appear in the column list.
                    if (col == null || col.IgnoreAdd) continue;
                    var colValue = property.GetValue(obj, null);
                    // Null values are left out rather than bound as NULL, so the column takes its
                    // table default; non-nullable value-type properties are never null and are
                    // always written, so a decimal 0 is stored as 0.
                    if (colValue == null) continue;
                    cols += col.Column + ",";
                    if (colValue is DateTime)
                    {
                        // Parameters are numbered in the order GetProperties returns the
                        // properties: with id = "a", name = null and created_time set, in that
                        // order, the text becomes insert into t(id,created_time) values(@p0,@p1),
                        // with the date bound as yyyy-MM-dd HH:mm:ss text.
                        args += "@p" + count + ",";
                        parameterList.Add(new SQLiteParameter("@p" + count, ((DateTime)colValue).ToString("yyyy-MM-dd HH:mm:ss")));
                    }
                    else
                    {
                        args += "@p" + count + ",";
                        parameterList.Add(new SQLiteParameter("@p" + count, colValue));
                    }
                    count++;
                }
            }
            if (cols.Length > 0)
            {
                // Drops the trailing comma the loop left on both lists.
                cols=cols.Substring(0, cols.Length - 1);
                args = args.Substring(0, args.Length - 1);
                return new object[] { string.Format("insert into {0}({1}) values({2})", TableName, cols,
                args), parameterList.ToArray() };
            }
            return null;
        }

        /// <summary>
        /// 生成更新语句
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private object[] GenerateUpdateSql(object obj)
        {
            // Returns the UPDATE text and its parameters, with key columns in WHERE and non-null
            // other columns in SET, or null when either part would be empty.
            Type type = obj.GetType();
            // 获取属性
            string TableName = FindByTable(type.GetCustomAttributes(false)).Table;
            var properties = type.GetProperties(); // 获取属性

            string set = "";
            string where = "";
            int count = 0;
            List<SQLiteParameter> parameterList = new List<SQLiteParameter>();
            foreach (PropertyInfo property in properties)
            {
                // 获取该属性当前的特性列表
                object[] attributes = property.GetCustomAttributes(false);
                if (attributes.Length > 0)
                {
                    var col = FindByTable(attributes);
                    // IgnoreUpdate removes a column from both SET and WHERE, so a key column
                    // marked that way is not used to match rows.
                    if (col == null || col.IgnoreUpdate) continue;
                    var colValue = property.GetValue(obj, null);
                    // Key columns always go to WHERE and are never updated; every key must be
                    // non-null or no statement is built at all.
                    if (col.PrimaryKey)
                    {
                        if (colValue == null)
                        {
                            return null;
                        }
                        where += col.Column + "=@p" + count + " and ";
                        parameterList.Add(new SQLiteParameter("@p" + count, colValue));
                        // A single counter numbers both WHERE and SET parameters, so names never
                        // collide: with id (key) before name, the text is update t set name=@p1
                        // where id=@p0.
                        count++;
                    }
                    else if (colValue != null)
                    {
                        // Null non-key values stay out of SET, so a property left null keeps the
                        // stored value instead of clearing it.
                        if (colValue is DateTime)
                        {
                            set += col.Column + "=@p" + count + ",";
                            parameterList.Add(new SQLiteParameter("@p" + count, ((DateTime)colValue).ToString("yyyy-MM-dd HH:mm:ss")));
                        }
                        else
                        {
                            set += col.Column + "=@p" + count + ",";
                            parameterList.Add(new SQLiteParameter("@p" + count, colValue));
                        }
                        count++;
                    }
                }
            }
            // An object with keys but no other non-null value, or a type with no key column,
            // yields null and nothing is updated.
            if (set.Length > 0 && where.Length > 0)
            {
                // Removes the trailing comma here; the following line cuts the last " and ", which
                // is five characters, from WHERE.
                set = set.Substring(0, set.Length - 1);
                where = where.Substring(0, where.Length - 5);
                return new object[] { string.Format("update {0} set {1} where {2}", TableName,
                    set, where), parameterList.ToArray() };
            }
            return null;
        }

        /// <summary>
        /// 生成删除语句
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private object[] GenerateDeleteSql(object obj)
        {
            Type type = obj.GetType();
            // 获取属性
            string TableName = FindByTable(type.GetCustomAttributes(false)).Table;
            var properties = type.GetProperties(); // 获取属性

            string where = "";
            List<SQLiteParameter> parameterList = new List<SQLiteParameter>();
            int count = 0;
            foreach (PropertyInfo property in properties)
            {
                // 获取该属性当前的特性列表
                object[] attributes = property.GetCustomAttributes(false);
                if (attributes.Length > 0)
                {
                    var col = FindByTable(attributes);
                    // Only key columns matter here; IgnoreAdd and IgnoreUpdate do not affect
                    // deletes.
                    if (col == null || !col.PrimaryKey) continue;
                    var colValue = property.GetValue(obj, null);
                    if (colValue == null)
                    {
                        return null;
                    }
                    where += col.Column + "=@p" + count + " and ";
                    parameterList.Add(new SQLiteParameter("@p" + count, colValue));
                    count++;
                }
            }
            // True only when at least one key column with a value was found.
            if (where.Length > 0 && where.Length > 0)
            {
                where = where.Substring(0, where.Length - 5);
                // For a composite key a, b this produces delete from t where a=@p0 and b=@p1.
                return new object[] { string.Format("delete from {0} where {1}", TableName,
                    where), parameterList.ToArray() };
            }
            return null;
        }

        /// <summary>
        /// 检查是否存在满足条件的记录
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="cmd"></param>
        /// <returns></returns>
        private bool CheckIfExist(object obj, SQLiteCommand cmd)
        {
            // Builds a count query over the key columns; a null key means the object is treated as
            // new, and a type with no key column also reports false, which sends it down the
            // insert path.
            Type type = obj.GetType();
            string TableName = FindByTable(type.GetCustomAttributes(false)).Table;
            var properties = type.GetProperties(); // 获取属性
            string where = "";
            List<SQLiteParameter> parameterList = new List<SQLiteParameter>();
            int count = 0;
            foreach (PropertyInfo property in properties)
            {
                // 获取该属性当前的特性列表
                object[] attributes = property.GetCustomAttributes(false);
                if (attributes.Length > 0)
                {
                    var col = FindByTable(attributes);
                    if (col != null && col.PrimaryKey)
                    {
                        var colValue = property.GetValue(obj, null);
                        if (colValue == null || colValue == "")
                        {
                            // 主键为空则插入
                            return false;
                        }
                        where += col.Column + "=@p" + count + " and ";
                        parameterList.Add(new SQLiteParameter("@p" + count, colValue));
                        count++;
                    }
                }
            }

            if (where.Length > 0)
            {
                where = where.Substring(0, where.Length - 5);
                // The text is also placed on the passed command, but the count itself runs through
                // ExecuteScalar on a separate connection.
                cmd.CommandText = string.Format("select count(1) from {0} where {1}", TableName,
                    where);
                var obj1 = ExecuteScalar(string.Format("select count(1) from {0} where {1}", TableName,
                    where), parameterList.ToArray());
                // System.Data.SQLite returns count(1) as Int64, hence the cast to long; a null
                // from a logged error counts as 0, meaning not found, and leads to an insert.
                var ct = obj1 != null ? (long)obj1 : 0;
                return ct > 0;
            }
            return false;
        }

        /// <summary>
        /// The choice rests on the count alone: a found row gets an UPDATE, otherwise an INSERT. A
        /// stored row whose object has no non-key value set returns 0, as does a new object with no
        /// non-null value outside IgnoreAdd columns.
        /// </summary>
        private int DoInsertOrUpdate(object obj, SQLiteCommand cmd)
        {
            object[] arrSql = null;
            if (CheckIfExist(obj, cmd))
            {
                arrSql = GenerateUpdateSql(obj);
            }
            else
            {
                arrSql = GenerateInsertSql(obj);
            }
            if (arrSql == null) return 0;
            return ExecuteNonQuery((string)arrSql[0], (SQLiteParameter[])arrSql[1]);
        }

        // 寻找attributes当中最关键的一个attribute
        private ByTable FindByTable(object[] attr)
        {
            // Returns the first ByTable among the attributes, or null for a null or empty array;
            // other attribute kinds are passed over, so a property carrying only unrelated
            // attributes counts as unmapped.
            if (attr != null && attr.Length > 0)
            {
                foreach (object attribute in attr)
                {
                    if (attribute is ByTable)
                    {
                        var col = attribute as ByTable;
                        return col;
                    }
                }
            }
            return null;
        }
    }
}
