/*
 * Pulls changes from the server, either on a five-minute timer or when called directly, and writes
 * them into the local SQLite store, caches and open windows. DoSync sends the last sync time and
 * the device code. If the reply carries a Clear instruction, it acts on that and stops. Otherwise
 * it walks every returned key, upserts or deletes matching records, updates pending sales, and
 * downloads any referenced images. The server's SysTime becomes the new last sync time only after
 * every key was applied and SyncComplete has run, so a run that fails or throws asks for the same
 * changes again. The volatile _onSync flag stops a second request from starting while one is
 * outstanding.
 */
using BririRia.app;
using BririRia.common;
using BririRia.common.cache;
using BririRia.common.interval;
using BririRia.common.utils;
using BririRia.employee.model;
using BririRia.login.window;
using BririRia.noticeorder.model;
using BririRia.pending.service;
using BririRia.product.model;
using BririRia.result;
using BririRia.sale.model;
using BririRia.sale.window;
using BririRia.supply.model;
using BririRia.system.model;
using BririRia.sz.model;
using BririRia.tenant.model;
using BririRia.vip.model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Timers;

namespace BririRia.sync.service
{
    /// <summary>
    /// Static, so the timer, the busy flag and the completion callback are shared by the whole
    /// process.
    /// </summary>
    public static class SyncService
    {
        /// <summary>
        /// Return codes of DoSync. ClearData means the server asked for a local wipe, and nothing
        /// else in that reply was applied.
        /// </summary>
        public const byte SyncSuccess = 1;
        public const byte SyncFailed = 0;
        public const byte ClearData = 2;
        // 默认间隔
        private const double SyncDefValue = 5d;
        // 清空数据
        public const string Clear = "Clear";
        // 初始时间
        private const string SyncInitTime = "1970-01-01 00:00:00";
        /// <summary>
        /// Subscribers run synchronously near the end of DoSync, on whichever thread ran it; when
        /// triggered by the interval, that is a timer thread.
        /// </summary>
        public delegate void SyncCompleteEvent();
        public static SyncCompleteEvent SyncComplete;
        private static Timer _timer;
        /// <summary>
        /// True while a sync request is outstanding. It is volatile because timer callbacks and
        /// direct calls may read it from different threads.
        /// </summary>
        private static volatile bool _onSync = false;

        /**
         * 开始定时器
         */
        public static void StartInterval()
        {
            // A new timer is built only when there is none or the current one is not enabled, so
            // repeated calls do not pile up running timers.
            if (_timer == null || !_timer.Enabled)
            {
                _timer = new Timer
                {
                    Enabled = true,
                    Interval = 1000 * 60 * SyncDefValue
                };
                _timer.Start();

                // The handler is attached to each newly built timer. The first tick comes one full
                // interval after start, not immediately.
                _timer.Elapsed += DoSync;
            }
        }

        /**
         * 关闭定时器
         */
        public static void CloseInterval()
        {
            if (_timer != null)
            {
                // Close disposes the timer, so no further Elapsed ticks are raised from it.
                _timer.Close();
            }
        }

        /**
         * 同步
         */
        private static void DoSync(object source, ElapsedEventArgs e)
        {
            // Timer ticks always use raiseClear = true, so a Clear instruction found by the
            // interval acts on the open window.
            DoSync();
        }

        /**
         * 执行同步
         * 0-失败 1-成功 2-清空数据
         */
        public static byte DoSync(bool raiseClear = true)
        {
            // A call that arrives while the flag is set does no work and reports 1, the same value
            // as SyncSuccess.
            if (_onSync) return 1;
            try
            {
                _onSync = true;

                bool syncChangeProduct = false;
                string url = "/tenant/sync-data";

                // The last sync time is stored as a date-time string. When it is missing or blank,
                // the fixed initial time is sent instead.
                string lstmp = SystemParam.Get("last_sync_time");
                if (string.IsNullOrWhiteSpace(lstmp))
                    lstmp = SyncInitTime;

                // Convert.ToDateTime throws on a stored value it cannot parse; the catch below
                // then reports SyncFailed.
                var lm = Convert.ToDateTime(lstmp);
                long llstmp = DateTimeUtils.ConvertDateTimeToInt(lm);

                // The query carries lstmp, the numeric form produced by DateTimeUtils, and the
                // stored device code.
                url += "?lstmp=" + llstmp + "&deviceCode=" + SystemParam.Get("device_code");
                // A null result, or any Code other than "1", counts as failure and leaves
                // last_sync_time unchanged.
                Result<Dictionary<string, object>> resp = ByHttpClient.Get<Dictionary<string, object>>(url, null, false);
                if (resp == null || resp.Code != "1")
                {
                    _onSync = false;
                    return SyncFailed;
                }

                Dictionary<string, object> reqData = resp.Data;
                _onSync = false;
                // An empty payload returns success without saving SysTime, so the next call sends
                // the same lstmp again.
                if (reqData.Count == 0)
                    return SyncSuccess;

                // The Clear check is a separate pass that runs before any data is applied, so a
                // Clear instruction wins whatever the key order. The key matches
                // case-insensitively and the value must read as "1".
                foreach (KeyValuePair<string, object> d in reqData)
                {
                    if (d.Key.ToLower().Equals(Clear.ToLower())
                        && Convert.ToString(d.Value) == "1")
                    {
                        // With raiseClear false, the caller only gets the ClearData code and must
                        // act on it itself. Otherwise the sale window, if open, or else the login
                        // window, if open, performs the wipe.
                        if (raiseClear)
                        {
                            if (ClearUtils.IsSaleWindowOn)
                                SaleWindow.Current.ClearDataAndRestart();
                            else if (ClearUtils.IsLoginWindowOn)
                                LoginWindow.Current.ClearAndShowTenantLogin();
                        }
                        _onSync = false;
                        return ClearData;
                    }
                }

                // Second pass: keys are matched in lower case, and blank keys, null values and
                // unrecognised keys are skipped.
                foreach (KeyValuePair<string, object> d in reqData)
                {
                    if (string.IsNullOrWhiteSpace(d.Key)) continue;
                    if (d.Value == null) continue;
                    switch (d.Key.ToLower())
                    {
                        // 系统参数
                        case "systemparam":
                            // The value is read as JSON text through ToString and parsed into
                            // string pairs, and each pair overwrites one system parameter.
                            // last_sync_time is written after this loop, so that final write wins
                            // even if the payload also carries it.
                            var systemParams = JsonConvert.DeserializeObject<Dictionary<string, string>>(d.Value.ToString());
                            if (systemParams == null || systemParams.Count == 0) break;
                            foreach (KeyValuePair<string, string> item in systemParams)
                            {
                                SystemParam.Set(item.Key, item.Value);
                            }
                            break;
                        // 租户配置
                        case "tenantconfig":
                            // Works like the system-parameter case, but writes each pair into
                            // TenantConfig.
                            var tenantConfig = JsonConvert.DeserializeObject<Dictionary<string, string>>(d.Value.ToString());
                            if (tenantConfig == null || tenantConfig.Count == 0) break;
                            foreach (KeyValuePair<string, string> item in tenantConfig)
                            {
                                TenantConfig.Set(item.Key, item.Value);
                            }
                            break;
                        // 员工
                        case "employee":
                            // Rule for every entity case below: a record with DelFlag 1 is deleted
                            // locally, and any other value, null included, is inserted or updated.
                            var emps = JsonConvert.DeserializeObject<List<Employee>>(d.Value.ToString());
                            if (emps != null && emps.Count > 0)
                            {
                                foreach (Employee emp in emps)
                                {
                                    if (emp.DelFlag == 1 && emp.DelFlag != null)
                                    {
                                        SqliteHelper.Instance.Delete(emp);
                                    }
                                    else
                                    {
                                        SqliteHelper.Instance.InsertOrUpdate(emp);
                                    }
                                }
                                // 刷新当前登录员工缓存, 保留权限
                                if (TenantInfoCache.Employee != null)
                                {
                                    foreach (Employee emp in emps)
                                    {
                                        if (emp.Id == TenantInfoCache.Employee.Id)
                                        {
                                            // CopyProperties overwrites the cached logged-in
                                            // employee with the synced record. Permission is saved
                                            // first and put back, so the cached permissions
                                            // survive. Only the first record with a matching Id is
                                            // applied, and the sale window, if open, then
                                            // refreshes its employee display.
                                            string permission = TenantInfoCache.Employee.Permission;
                                            BeanUtils.CopyProperties(emp, TenantInfoCache.Employee);
                                            TenantInfoCache.Employee.Permission = permission;
                                            if (ClearUtils.IsSaleWindowOn)
                                                SaleWindow.Current.ResetEmployeeInfo();
                                            break;
                                        }
                                    }
                                }
                            }
                            break;

                        // 租户信息
                        case "tenantinfo":
                            // The tenant record is stored, copied into the cached TenantInfo
                            // object, and its code images are fetched.
                            TenantInfo tenantInfo = JsonConvert.DeserializeObject<TenantInfo>(d.Value.ToString());
                            SqliteHelper.Instance.InsertOrUpdate(tenantInfo);
                            // 刷新租户缓存
                            BeanUtils.CopyProperties(tenantInfo, TenantInfoCache.TenantInfo);
                            // 如果二维码改变了, 就下载
                            DownloadImage(tenantInfo.PersonalAlipayCodeLinkUrl, "Resources/images/");
                            // Each of these images is fetched only when no file with the URL's
                            // last path segment exists yet. An image replaced on the server under
                            // the same name is therefore not downloaded again.
                            DownloadImage(tenantInfo.PersonalWechatCodeLinkUrl, "Resources/images/");
                            DownloadImage(tenantInfo.PersonalYlkCodeLinkUrl, "Resources/images/");
                            // The wxacode image goes to its own folder, separate from the payment
                            // code images.
                            DownloadImage(tenantInfo.WxacodeUrl, "Resources/wxacode/");
                            break;
                        // 产品
                        case "product":
                            List<Product> products = JsonConvert.DeserializeObject<List<Product>>(d.Value.ToString());
                            if (products != null && products.Count > 0)
                            {
                                // Any product, product type or product package record sets
                                // syncChangeProduct, which later decides whether SyncComplete
                                // fires.
                                syncChangeProduct = true;
                                foreach (Product p in products)
                                {
                                    if (p.DelFlag == 1 && p.DelFlag != null)
                                    {
                                        SqliteHelper.Instance.Delete(p);
                                    }
                                    else
                                    {
                                        SqliteHelper.Instance.InsertOrUpdate(p);
                                        // For a kept product, its image is fetched and the product
                                        // name in locally stored pending sales is updated by
                                        // product id.
                                        DownloadImage(p.ImageUrl, "Resources/images/");
                                        PendingSaleService.UpdateProductNameByProductId(p.Id, p.ProductName);
                                    }
                                }
                            }
                            break;
                        // 产品分类
                        case "producttype":
                            // Product types use the same delete-or-upsert rule and also mark a
                            // product change.
                            List<ProductType> productTypes = JsonConvert.DeserializeObject<List<ProductType>>(d.Value.ToString());
                            if (productTypes != null && productTypes.Count > 0)
                            {
                                syncChangeProduct = true;
                                foreach (ProductType fw in productTypes)
                                {
                                    if (fw.DelFlag == 1 && fw.DelFlag != null)
                                    {
                                        SqliteHelper.Instance.Delete(fw);
                                    }
                                    else
                                    {
                                        SqliteHelper.Instance.InsertOrUpdate(fw);
                                    }
                                }
                            }
                            break;
                        // 产品套餐
                        case "productpackage":
                            // Product packages use the same delete-or-upsert rule and also mark a
                            // product change.
                            List<ProductPackage> productPackages = JsonConvert.DeserializeObject<List<ProductPackage>>(d.Value.ToString());
                            if (productPackages != null && productPackages.Count > 0)
                            {
                                syncChangeProduct = true;
                                foreach (ProductPackage fw in productPackages)
                                {
                                    if (fw.DelFlag == 1 && fw.DelFlag != null)
                                    {
                                        SqliteHelper.Instance.Delete(fw);
                                    }
                                    else
                                    {
                                        SqliteHelper.Instance.InsertOrUpdate(fw);
                                    }
                                }
                            }
                            break;

                        // 会员
                        case "vip":
                            // Upserted members also have their name and mobile phone pushed into
                            // locally stored pending sales by member id.
                            List<Vip> vips = JsonConvert.DeserializeObject<List<Vip>>(d.Value.ToString());
                            if (vips != null && vips.Count > 0)
                            {
                                foreach (Vip vip in vips)
                                {
                                    if (vip.DelFlag == 1 && vip.DelFlag != null)
                                    {
                                        SqliteHelper.Instance.Delete(vip);
                                    }
                                    else
                                    {
                                        SqliteHelper.Instance.InsertOrUpdate(vip);
                                        // 修改存储在本地的待销售订单的vip信息
                                        PendingSaleService.UpdateVipByVipId(vip.Id, vip.VipName, vip.MobilePhone);
                                    }
                                }
                            }
                            break;

                        // 供应商
                        case "supplier":
                            // Suppliers use the same delete-or-upsert rule and do not affect
                            // syncChangeProduct.
                            List<Supplier> suppliers = JsonConvert.DeserializeObject<List<Supplier>>(d.Value.ToString());
                            if (suppliers != null && suppliers.Count > 0)
                            {
                                foreach (Supplier vip in suppliers)
                                {
                                    if (vip.DelFlag == 1 && vip.DelFlag != null)
                                    {
                                        SqliteHelper.Instance.Delete(vip);
                                    }
                                    else
                                    {
                                        SqliteHelper.Instance.InsertOrUpdate(vip);
                                    }
                                }
                            }
                            break;

                        // 类型
                        case "sztype":
                            // SzType records use the same delete-or-upsert rule.
                            List<SzType> szTypes = JsonConvert.DeserializeObject<List<SzType>>(d.Value.ToString());
                            if (szTypes != null && szTypes.Count > 0)
                            {
                                foreach (SzType vip in szTypes)
                                {
                                    if (vip.DelFlag == 1 && vip.DelFlag != null)
                                    {
                                        SqliteHelper.Instance.Delete(vip);
                                    }
                                    else
                                    {
                                        SqliteHelper.Instance.InsertOrUpdate(vip);
                                    }
                                }
                            }
                            break;

                        // 会员售卡类型
                        case "vipsztype":
                            // This value is serialized back to JSON and parsed again, rather than
                            // read through ToString like the other cases.
                            List<VipSzItem> vipsz = JsonConvert.DeserializeObject<List<VipSzItem>>(JsonConvert.SerializeObject(d.Value));
                            if (vipsz != null && vipsz.Count > 0)
                            {
                                if (vipsz != null && vipsz.Count > 0)
                                {
                                    List<SzType> szList = new List<SzType>();
                                    foreach (VipSzItem sz in vipsz)
                                    {
                                        // Each entry becomes an SzType holding only Id, taken from
                                        // SzTypeId, and DefaultMoney, taken from SzMoney. The
                                        // whole list is written in one call.
                                        SzType szItem = new SzType { Id = sz.SzTypeId, DefaultMoney = sz.SzMoney };
                                        szList.Add(szItem);
                                    }
                                    SqliteHelper.Instance.InsertOrUpdate(szList);
                                }
                            }
                            break;

                        // 出货单
                        case "noticeorder":
                            List<NoticeOrder> noticeOrders = JsonConvert.DeserializeObject<List<NoticeOrder>>(d.Value.ToString());
                            List<NoticeOrderDetail> ns = new List<NoticeOrderDetail>();
                            foreach (NoticeOrder n in noticeOrders)
                            {
                                foreach (var t in n.ProductList)
                                {
                                    // Each detail gets OrderId set to its parent order's Id, so
                                    // the flat detail list written below stays linked to its
                                    // order.
                                    t.OrderId = n.Id;
                                };
                                ns.AddRange(n.ProductList);
                                // An order whose State is 2 also counts as a product-affecting
                                // change for SyncComplete.
                                if (n.State == 2)
                                {
                                    syncChangeProduct = true;
                                }
                            }
                            // Orders are written before their details, each as one whole list.
                            SqliteHelper.Instance.InsertOrUpdate(noticeOrders);
                            SqliteHelper.Instance.InsertOrUpdate(ns);
                            break;
                    }
                }

                // 同步入库后的回调
                if (SyncComplete != null)
                {
                    // The callback fires only when there is a subscriber and product-affecting
                    // data arrived. It runs before last_sync_time is saved, so an exception from a
                    // subscriber lands in the catch and the same changes are requested on the next
                    // run.
                    if (syncChangeProduct)
                    {
                        SyncComplete();
                    }
                }

                // SysTime comes from the server response and becomes the baseline sent as lstmp
                // next time.
                SystemParam.Set("last_sync_time", resp.SysTime);
                return SyncSuccess;
            }
            catch (Exception e)
            {
                // Any exception, whether from parsing, storage, downloads or callbacks, is logged
                // and reported as SyncFailed. Records written before the exception stay written.
                App.log.Error("SyncService DoSync");
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
                return SyncFailed;
            }
            finally
            {
                // Clears the busy flag on every exit path, the early returns included.
                _onSync = false;
            }
        }

        /**
         * 下载图片
         */
        public static void DownloadImage(string imageUrl, string localPath)
        {
            // Blank or null URLs are ignored.
            if (!string.IsNullOrWhiteSpace(imageUrl))
            {
                // The file name is the text after the last '/': for "a/b/qr.png" it is "qr.png". A
                // URL with no '/' is used whole.
                string fileName = imageUrl.Substring(imageUrl.LastIndexOf("/") + 1);
                string filePath = localPath + fileName;
                if (!File.Exists(filePath))
                {
                    // 如果图片本地没有
                    // 下载图片呀
                    DownloadOneFileByUrlWithWebClient(fileName, imageUrl, localPath);
                }
            }
        }

        /// <summary>
        /// Downloads url to fileName inside localPath under the application base directory. It
        /// refuses targets that resolve outside that folder and logs download errors instead of
        /// throwing.
        /// </summary>
        public static void DownloadOneFileByUrlWithWebClient(string fileName, string url, string localPath)
        {
            WebClient wc = new WebClient();
            // localPath becomes absolute under AppDomain.CurrentDomain.BaseDirectory, and fullPath
            // is the target file inside it.
            localPath = AppDomain.CurrentDomain.BaseDirectory + "/" + localPath;
            string fullPath = localPath + fileName;
            // A fileName such as "..\x.png" would resolve outside the folder; such a target is
            // logged and skipped.
            if (!IsInsideFolder(localPath, fullPath))
            {
                App.log.Error(url + " " + fullPath);
                return;
            }
            // Returns early when the file is already there, so existing files are never
            // overwritten.
            if (File.Exists(fullPath))
            {
                return;
            }
            // 路径需要创建
            if (!Directory.Exists(localPath))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(localPath);
            }
            try
            {
                // DownloadFile blocks until it finishes, so the sync thread waits for each image
                // in turn.
                wc.DownloadFile(url, fullPath);
            }
            catch (Exception e)
            {
                App.log.Error(url + " " + fullPath);
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            try
            {
                // Both paths are resolved with GetFullPath, and the base gets exactly one trailing
                // separator. That way a sibling folder such as "images2" does not pass as being
                // inside "images".
                string baseFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(path);
                // The target must be strictly longer than the base and start with it, ignoring
                // case. An empty fileName resolves to the folder itself and is rejected.
                return full.Length > baseFull.Length && full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Any path that GetFullPath cannot resolve counts as outside.
                return false;
            }
        }
    }
}
