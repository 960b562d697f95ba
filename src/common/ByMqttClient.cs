/*
 * Keeps one process-wide MQTT connection for the tenant and applies the data changes pushed over
 * it to the local SQLite store and in-memory caches. Connect reads the broker address, credentials
 * and device identity from the system parameter cache, subscribes to the tenant's open id topic
 * and attaches MessageReceive. Disconnect closes the connection and stops Reconnect from
 * connecting until Connect is called again. MessageReceive decodes each payload as a JSON object
 * whose keys name an entity kind and writes each record according to its operation type. For most
 * kinds it then hands the typed list to the MessageDealer callback under a lowercase key, and a
 * Clear command in a payload overrides everything else in it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BririRia.app;
using BririRia.product.model;
using BririRia.common.cache;
using BririRia.common.model;
using Newtonsoft.Json;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using BririRia.vip.model;
using BririRia.vip.service;
using BririRia.supply.service;
using BririRia.supply.model;
using BririRia.employee.service;
using BririRia.employee.model;
using BririRia.pending.service;
using BririRia.product.service;
using BririRia.sz.service;
using BririRia.sz.model;
using BririRia.noticeorder.service;
using BririRia.noticeorder.model;
using System.Threading.Tasks;
using System.Media;
using BririRia.Properties;
using BririRia.common.interval;
using BririRia.common.utils;
using BririRia.sync.service;
using BririRia.tenant.model;
using BririRia.print.utils;

namespace BririRia.common
{
    public static class ByMqttClient
    {
        /// <summary>
        /// The single client instance, null until the first connect; it is replaced by a new
        /// instance on each Connect that finds no connected client and a non-blank mqtt_url.
        /// </summary>
        private static MqttClient _mqttClient = null;
        /// <summary>
        /// True for the duration of a Connect call, so an overlapping call returns at once instead
        /// of building a second client.
        /// </summary>
        private static Boolean _isConnecting = false;
        /// <summary>
        /// Raised by Disconnect and cleared by Connect; together with _autoConnect it decides
        /// whether Reconnect may connect. After any Connect or Disconnect call the two flags hold
        /// opposite values.
        /// </summary>
        private static Boolean _neverReconnecting = false;
        /// <summary>
        /// Becomes true on any Connect call, even one that returns early, so Reconnect keeps
        /// retrying after a skipped or failed first attempt.
        /// </summary>
        private static Boolean _autoConnect = false;

        // Define delegate.
        public delegate void MessageDealerEvent(string key, object o);
        /// <summary>
        /// Optional listener told about each applied batch, called with a lowercase entity key such
        /// as "vip" and the deserialized list. It runs on the thread that raises the client's
        /// publish event and inside MessageReceive's try block, so its exceptions are logged there
        /// instead of propagating.
        /// </summary>
        public static MessageDealerEvent MessageDealer;

        /// <summary>
        /// Connects and subscribes unless a connect is already running or the current client is
        /// connected. A blank tenantId falls back to the cached tenant's id, and a blank
        /// tenant_open_id parameter falls back to the cached tenant's open id. A blank mqtt_url
        /// ends the call without creating a client. Errors are logged, not thrown, and the finally
        /// block clears _isConnecting on every path, including the early returns inside the try.
        /// </summary>
        public static void Connect(string tenantId = null)
        {
            // Reconnect is armed before the guards, so even a call that is skipped here enables
            // later retries.
            _autoConnect = true;
            _neverReconnecting = false;
            if (_isConnecting)
            {
                return;
            }
            _isConnecting = true;
            try
            {
                if (_mqttClient != null && _mqttClient.IsConnected)
                {
                    return;
                }
                if (string.IsNullOrWhiteSpace(tenantId))
                {
                    tenantId = Convert.ToString(TenantInfoCache.TenantInfo.TenantId);
                }
                string mqttUrl = ParamCacheUtils.Get("mqtt_url", ParamCacheUtils.SystemParamTable);
                string tenantOpenId = ParamCacheUtils.Get("tenant_open_id", ParamCacheUtils.SystemParamTable);
                string username = ParamCacheUtils.Get("mqtt_username", ParamCacheUtils.SystemParamTable);
                string password = ParamCacheUtils.Get("mqtt_password", ParamCacheUtils.SystemParamTable);
                string deviceCode = ParamCacheUtils.Get("device_code", ParamCacheUtils.SystemParamTable);
                string mac = ParamCacheUtils.Get("mac", ParamCacheUtils.SystemParamTable);
                if (string.IsNullOrWhiteSpace(tenantOpenId))
                {
                    tenantOpenId = TenantInfoCache.TenantInfo.OpenId;
                }
                if (string.IsNullOrWhiteSpace(mqttUrl))
                {
                    return;
                }
                string[] sp = mqttUrl.Substring(6).Split(':');
                // Plain TCP: secure is false and no certificates are given.
                _mqttClient = new MqttClient(sp[0], Convert.ToInt32(sp[1]), false, null, null, MqttSslProtocols.None);
                // The client id joins the tenant, the device code and the MAC; for example, tenant
                // 12, device code A01 and MAC m give "CZB_P_T12_DA01_V256_m", so each device of a
                // tenant gets its own id.
                _mqttClient.Connect("CZB_P_T" + tenantId + "_D" + deviceCode + "_V256_" + mac, username, password);
                // Only the tenant's open id topic is subscribed, at QoS level 2 (exactly once).
                _mqttClient.Subscribe(new string[] { tenantOpenId }, new byte[] { MqttMsgBase.QOS_LEVEL_EXACTLY_ONCE });
                _mqttClient.MqttMsgPublishReceived += MessageReceive;
                _mqttClient.ConnectionClosed += (object sender, EventArgs args) =>
                {
                };
            }
            catch (Exception e)
            {
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
            finally
            {
                _isConnecting = false;
            }
        }

        /// <summary>
        /// Closes the current client if it is connected. The finally block then disables Reconnect
        /// whether or not the disconnect succeeded, and only a later Connect lifts that block.
        /// </summary>
        public static void Disconnect()
        {
            try
            {
                if (_mqttClient != null && _mqttClient.IsConnected)
                {
                    _mqttClient.Disconnect();
                }
            }
            catch (Exception e)
            {
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
            finally
            {
                _neverReconnecting = true;
                _autoConnect = false;
            }
        }

        /// <summary>
        /// Intended for repeated calls. It connects only after a Connect and before a Disconnect,
        /// and only when there is no client or the client has dropped. It calls Connect without a
        /// tenant, so the id comes from TenantInfoCache.
        /// </summary>
        public static void Reconnect()
        {
            if (_autoConnect && !_neverReconnecting)
            {
                if (_mqttClient == null || (_mqttClient != null && !_mqttClient.IsConnected))
                {
                    Connect();
                }
            }
        }

        /// <summary>
        /// Handles one publish, whose payload must be UTF-8 JSON with a top-level object mapping
        /// entity names to arrays of records. Keys are matched case-insensitively through ToLower,
        /// and keys with blank names or null values are skipped. Any exception stops the rest of
        /// the payload and is only logged, so keys handled earlier stay applied.
        /// </summary>
        private static void MessageReceive(object sender, MqttMsgPublishEventArgs e)
        {
            try
            {
                if (e.Message == null)
                {
                    return;
                }
                string json = Encoding.UTF8.GetString(e.Message);
                if (string.IsNullOrWhiteSpace(json))
                {
                    return;
                }
                Dictionary<string, object> dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
                if (dict == null || dict.Count == 0)
                {
                    return;
                }
                // The first pass looks only for a Clear command. A value of "1" under any casing
                // of the key resets the open sale window, or else the login window, and then
                // returns, so no other key in the same payload is applied.
                foreach (KeyValuePair<string, object> kv in dict)
                {
                    if (!string.IsNullOrWhiteSpace(kv.Key) && kv.Value != null)
                    {
                        string key = kv.Key.ToLower();
                        if (key.Equals("Clear".ToLower()) && Convert.ToString(kv.Value) == "1")
                        {
                            if (ClearUtils.IsSaleWindowOn)
                            {
                                sale.window.SaleWindow.Current.ClearDataAndRestart();
                            }
                            else if (ClearUtils.IsLoginWindowOn)
                            {
                                login.window.LoginWindow.Current.ClearAndShowTenantLogin();
                            }
                            return;
                        }
                    }
                }
                // The second pass applies each known key in enumeration order; keys that match no
                // branch are ignored.
                foreach (KeyValuePair<string, object> kv in dict)
                {
                    if (!string.IsNullOrWhiteSpace(kv.Key) && kv.Value != null)
                    {
                        string key = kv.Key.ToLower();
                        if (key.Equals("TenantInfo".ToLower()))
                        {
                            // Values arrive as untyped JSON tokens, so each branch serializes the
                            // value back to text and deserializes it into the typed list.
                            List<TenantInfo> listTenantInfo = JsonConvert.DeserializeObject<List<TenantInfo>>(JsonConvert.SerializeObject(kv.Value));
                            if (listTenantInfo == null || listTenantInfo.Count == 0)
                            {
                                continue;
                            }
                            // Only the first record is used. Its properties are copied onto the
                            // cached TenantInfo object, so holders of that object see the new
                            // values. The four linked images are then fetched into local folders
                            // and the record is saved.
                            TenantInfo tenantInfo = listTenantInfo[0];
                            BeanUtils.CopyProperties(tenantInfo, TenantInfoCache.TenantInfo);
                            SyncService.DownloadImage(tenantInfo.PersonalAlipayCodeLinkUrl, "Resources/images/");
                            SyncService.DownloadImage(tenantInfo.PersonalWechatCodeLinkUrl, "Resources/images/");
                            SyncService.DownloadImage(tenantInfo.PersonalYlkCodeLinkUrl, "Resources/images/");
                            SyncService.DownloadImage(tenantInfo.WxacodeUrl, "Resources/wxacode/");
                            SqliteHelper.Instance.InsertOrUpdate(tenantInfo);
                            if (MessageDealer != null)
                            {
                                MessageDealer("tenantinfo", listTenantInfo);
                            }
                        }
                        else if (key.Equals("TenantConfig".ToLower()))
                        {
                            // Each list element is a flat string map, and every pair becomes one
                            // TenantConfig that is also passed to TenantConfig.Set. For example,
                            // [{"a":"1","b":"2"},{"c":"3"}] yields three entries, and the list
                            // simply grows past its initial capacity of two.
                            List<Dictionary<string, string>> listDict = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(JsonConvert.SerializeObject(kv.Value));
                            if (listDict == null || listDict.Count == 0)
                            {
                                continue;
                            }
                            List<TenantConfig> listRes = new List<TenantConfig>(listDict.Count);
                            foreach (Dictionary<string, string> dictTmp in listDict)
                            {
                                foreach (KeyValuePair<string, string> kvTmp in dictTmp)
                                {
                                    TenantConfig tenantConfig = new TenantConfig { Key = kvTmp.Key, Value = kvTmp.Value };
                                    listRes.Add(tenantConfig);
                                    TenantConfig.Set(kvTmp.Key, kvTmp.Value);
                                }
                            }
                            if (MessageDealer != null)
                            {
                                MessageDealer("tenantconfig", listRes);
                            }
                        }
                        else if (key.Equals("Vip".ToLower()))
                        {
                            List<Vip> list = JsonConvert.DeserializeObject<List<Vip>>(JsonConvert.SerializeObject(kv.Value));
                            if (list == null || list.Count == 0)
                            {
                                continue;
                            }
                            // A record is deleted when DelFlag is 1 or its operation is Delete,
                            // and that check wins over any other operation. Add inserts and Modify
                            // updates, and a modified vip's name and phone are also written into
                            // pending sales. A record with no operation changes nothing locally
                            // but is still part of the list sent to MessageDealer.
                            foreach (Vip vip in list)
                            {
                                if ((vip.DelFlag != null && vip.DelFlag == 1) || (vip.MqttOptType != null && vip.MqttOptType == MqttOptTypeEnum.Delete))
                                {
                                    VipService.DeleteById(vip.Id);
                                    continue;
                                }
                                if (vip.MqttOptType != null && vip.MqttOptType == MqttOptTypeEnum.Add)
                                {
                                    SqliteHelper.Instance.Insert(vip);
                                }
                                else if (vip.MqttOptType != null && vip.MqttOptType == MqttOptTypeEnum.Modify)
                                {
                                    SqliteHelper.Instance.Update(vip);
                                    PendingSaleService.UpdateVipByVipId(vip.Id, vip.VipName, vip.MobilePhone);
                                }
                            }
                            if (MessageDealer != null)
                            {
                                MessageDealer("vip", list);
                            }
                        }
                        else if (key.Equals("Supplier".ToLower()))
                        {
                            List<Supplier> list = JsonConvert.DeserializeObject<List<Supplier>>(JsonConvert.SerializeObject(kv.Value));
                            if (list == null || list.Count == 0)
                            {
                                continue;
                            }
                            // Same delete, add and modify rules as for vips, without touching
                            // pending sales.
                            foreach (Supplier supplier in list)
                            {
                                if ((supplier.DelFlag != null && supplier.DelFlag == 1) || (supplier.MqttOptType != null && supplier.MqttOptType == MqttOptTypeEnum.Delete))
                                {
                                    SupplierService.DeleteById(supplier.Id);
                                    continue;
                                }
                                if (supplier.MqttOptType != null && supplier.MqttOptType == MqttOptTypeEnum.Add)
                                {
                                    SqliteHelper.Instance.Insert(supplier);
                                }
                                else if (supplier.MqttOptType != null && supplier.MqttOptType == MqttOptTypeEnum.Modify)
                                {
                                    SqliteHelper.Instance.Update(supplier);
                                }
                            }
                            if (MessageDealer != null)
                            {
                                MessageDealer("supplier", list);
                            }
                        }
                        else if (key.Equals("Employee".ToLower()))
                        {
                            List<Employee> list = JsonConvert.DeserializeObject<List<Employee>>(JsonConvert.SerializeObject(kv.Value));
                            if (list == null || list.Count == 0)
                            {
                                continue;
                            }
                            // Unlike the other kinds, there is no continue after a delete, so a
                            // deleted record still reaches the check below for the logged-in
                            // employee.
                            foreach (Employee employee in list)
                            {
                                if ((employee.DelFlag != null && employee.DelFlag == 1) || (employee.MqttOptType != null && employee.MqttOptType == MqttOptTypeEnum.Delete))
                                {
                                    EmployeeService.DeleteById(employee.Id);
                                }
                                else
                                {
                                    if (employee.MqttOptType != null && employee.MqttOptType == MqttOptTypeEnum.Add)
                                    {
                                        SqliteHelper.Instance.Insert(employee);
                                    }
                                    else if (employee.MqttOptType != null && employee.MqttOptType == MqttOptTypeEnum.Modify)
                                    {
                                        SqliteHelper.Instance.Update(employee);
                                    }
                                }
                                // When the pushed record is the logged-in employee, its values are
                                // copied onto the cached employee while the cached Permission is
                                // kept. The sale window then refreshes its employee display if it
                                // is open.
                                if (TenantInfoCache.Employee != null && employee.Id == TenantInfoCache.Employee.Id)
                                {
                                    // 再取权限，因为mqtt推过来的权限信息，没有key信息
                                    string fix = TenantInfoCache.Employee.Permission;
                                    BeanUtils.CopyProperties(employee, TenantInfoCache.Employee);
                                    TenantInfoCache.Employee.Permission = fix;
                                    if (ClearUtils.IsSaleWindowOn)
                                    {
                                        sale.window.SaleWindow.Current.ResetEmployeeInfo();
                                    }
                                }
                            }
                            if (MessageDealer != null)
                            {
                                MessageDealer("employee", list);
                            }
                        }
                        else if (key.Equals("ProductType".ToLower()))
                        {
                            List<ProductType> list = JsonConvert.DeserializeObject<List<ProductType>>(JsonConvert.SerializeObject(kv.Value));
                            if (list == null || list.Count == 0)
                            {
                                continue;
                            }
                            // Deletes go through ProductService by type id; add and modify follow
                            // the same rules as the other kinds.
                            foreach (ProductType productType in list)
                            {
                                if ((productType.DelFlag != null && productType.DelFlag == 1) || (productType.MqttOptType != null && productType.MqttOptType == MqttOptTypeEnum.Delete))
                                {
                                    ProductService.DeleteProductTypeById(productType.Id);
                                    continue;
                                }
                                if (productType.MqttOptType != null && productType.MqttOptType == MqttOptTypeEnum.Add)
                                {
                                    SqliteHelper.Instance.Insert(productType);
                                }
                                else if (productType.MqttOptType != null && productType.MqttOptType == MqttOptTypeEnum.Modify)
                                {
                                    SqliteHelper.Instance.Update(productType);
                                }
                            }
                            if (MessageDealer != null)
                            {
                                MessageDealer("producttype", list);
                            }
                        }
                        else if (key.Equals("ProductPackage".ToLower()))
                        {
                            List<ProductPackage> list = JsonConvert.DeserializeObject<List<ProductPackage>>(JsonConvert.SerializeObject(kv.Value));
                            if (list == null || list.Count == 0)
                            {
                                continue;
                            }
                            // Same rules, with deletes going through ProductService by package id.
                            foreach (ProductPackage productPackage in list)
                            {
                                if ((productPackage.DelFlag != null && productPackage.DelFlag == 1) || (productPackage.MqttOptType != null && productPackage.MqttOptType == MqttOptTypeEnum.Delete))
                                {
                                    ProductService.DeleteProductPackageById(productPackage.Id);
                                    continue;
                                }
                                if (productPackage.MqttOptType != null && productPackage.MqttOptType == MqttOptTypeEnum.Add)
                                {
                                    SqliteHelper.Instance.Insert(productPackage);
                                }
                                else if (productPackage.MqttOptType != null && productPackage.MqttOptType == MqttOptTypeEnum.Modify)
                                {
                                    SqliteHelper.Instance.Update(productPackage);
                                }
                            }
                            if (MessageDealer != null)
                            {
                                MessageDealer("productpackage", list);
                            }
                        }
                        else if (key.Equals("Product".ToLower()))
                        {
                            List<Product> list = JsonConvert.DeserializeObject<List<Product>>(JsonConvert.SerializeObject(kv.Value));
                            if (list == null || list.Count == 0)
                            {
                                continue;
                            }
                            foreach (Product product in list)
                            {
                                if ((product.DelFlag != null && product.DelFlag == 1) || (product.MqttOptType != null && product.MqttOptType == MqttOptTypeEnum.Delete))
                                {
                                    ProductService.DeleteById(product.Id);
                                    continue;
                                }
                                // The product image is downloaded before the row is written, on
                                // both add and modify. A modify also renames the product in
                                // pending sales.
                                if (product.MqttOptType != null && product.MqttOptType == MqttOptTypeEnum.Add)
                                {
                                    SyncService.DownloadImage(product.ImageUrl, "Resources/images/");
                                    SqliteHelper.Instance.Insert(product);
                                }
                                else if (product.MqttOptType != null && product.MqttOptType == MqttOptTypeEnum.Modify)
                                {
                                    SyncService.DownloadImage(product.ImageUrl, "Resources/images/");
                                    SqliteHelper.Instance.Update(product);
                                    PendingSaleService.UpdateProductNameByProductId(product.Id, product.ProductName);
                                }
                            }
                            if (MessageDealer != null)
                            {
                                MessageDealer("product", list);
                            }
                        }
                        else if (key.Equals("SzType".ToLower()))
                        {
                            List<SzType> list = JsonConvert.DeserializeObject<List<SzType>>(JsonConvert.SerializeObject(kv.Value));
                            if (list == null || list.Count == 0)
                            {
                                continue;
                            }
                            // Same rules, with deletes going through SzService.
                            foreach (SzType szType in list)
                            {
                                if ((szType.DelFlag != null && szType.DelFlag == 1) || (szType.MqttOptType != null && szType.MqttOptType == MqttOptTypeEnum.Delete))
                                {
                                    SzService.DeleteSzTypeById(szType.Id);
                                    continue;
                                }
                                if (szType.MqttOptType != null && szType.MqttOptType == MqttOptTypeEnum.Add)
                                {
                                    SqliteHelper.Instance.Insert(szType);
                                }
                                else if (szType.MqttOptType != null && szType.MqttOptType == MqttOptTypeEnum.Modify)
                                {
                                    SqliteHelper.Instance.Update(szType);
                                }
                            }
                            if (MessageDealer != null)
                            {
                                MessageDealer("sztype", list);
                            }
                        }
                        else if (key.Equals("VipSzType".ToLower()))
                        {
                            List<sale.model.VipSzItem> list = JsonConvert.DeserializeObject<List<sale.model.VipSzItem>>(JsonConvert.SerializeObject(kv.Value));
                            if (list == null || list.Count == 0)
                            {
                                continue;
                            }
                            // Each item becomes a SzType that carries only its id and default
                            // money, and the batch is inserted or updated in one call. This key
                            // sends nothing to MessageDealer.
                            List<SzType> listTmp = new List<SzType>();
                            foreach (sale.model.VipSzItem vip in list)
                            {
                                SzType szType = new SzType
                                {
                                    Id = vip.SzTypeId,
                                    DefaultMoney = vip.SzMoney
                                };
                                listTmp.Add(szType);
                            }
                            SqliteHelper.Instance.InsertOrUpdate(listTmp);
                        }
                        else if (key.Equals("NoticeOrder".ToLower()))
                        {
                            List<NoticeOrder> list = JsonConvert.DeserializeObject<List<NoticeOrder>>(JsonConvert.SerializeObject(kv.Value));
                            if (list != null && list.Count > 0)
                            {
                                bool hasNewOrder = false;
                                foreach (NoticeOrder noticeOrder in list)
                                {
                                    // A null operation maps to 0 and, like any value other than 1,
                                    // 2 or 3, matches no case, so that order is ignored.
                                    int optType = noticeOrder.MqttOptType == null ? 0 : (int)noticeOrder.MqttOptType; 
                                    switch (optType)
                                    {
                                        case 1:
                                            // For value 1 the order row is inserted, and each
                                            // detail is stamped with the order's id before the
                                            // details are inserted. The order is then printed.
                                            SqliteHelper.Instance.Insert(noticeOrder);
                                            foreach (NoticeOrderDetail detail in noticeOrder.ProductList)
                                            {
                                                detail.OrderId = noticeOrder.Id;
                                            }
                                            SqliteHelper.Instance.Insert(noticeOrder.ProductList);
                                            PrintUtils.PrintOrder(noticeOrder, true);
                                            hasNewOrder = true;
                                            break;
                                        case 2:
                                            SqliteHelper.Instance.Update(noticeOrder);
                                            break;
                                        case 3:
                                            NoticeOrderService.DeleteById(noticeOrder.Id);
                                            break;
                                    }
                                }
                                // The alert sound plays once per payload, however many new orders
                                // it held, and runs on a pool thread so the handler does not wait
                                // for playback.
                                if (hasNewOrder) {
                                    Task.Run(() =>
                                    {
                                        SoundPlayer player = new SoundPlayer
                                        {
                                            Stream = Resources.coming
                                        };
                                        player.Play();
                                    });
                                }
                                // Listeners receive the whole list, including orders that were
                                // updated, deleted or ignored.
                                if (MessageDealer != null)
                                {
                                    MessageDealer("noticeorder", list);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.log.Error("ByMqttClient -> MessageReceive");
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
        }
    }
}
