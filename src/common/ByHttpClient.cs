/*
 * Sends the app's HTTP calls through one shared HttpClient and turns every reply into a Result<T>.
 * Get, Post, Put, Patch and Delete each build an absolute URL, serialize any body as camelCase
 * JSON and block until the reply arrives. Each one maps a cancelled or failed send to a
 * "RequestTimeout" result, and unparseable or null JSON to UnknownErrorCode. The token lives in
 * the client's default headers, so ResetToken, RemoveToken and a token header on a Post reply
 * change it for every later call. A login.000000 reply, when isCheckToken is true, makes
 * DoLoginWhenSessionTimeout log in again from stored credentials and replay the call once.
 * HandleErrorMessage turns result codes into dialogs or window changes.
 */
using BririRia.app;
using BririRia.common.cache;
using BririRia.common.interval;
using BririRia.confirm.window;
using BririRia.employee.model;
using BririRia.login.model;
using BririRia.login.window;
using BririRia.result;
using BririRia.sale.window;
using BririRia.shift.service;
using BririRia.sync.service;
using BririRia.system.model;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace BririRia.common {

internal static class ByHttpClient {
	/// <summary>
	/// Shared by every request, so its default headers (token, sc, v) go out on all calls made
	/// through this class.
	/// </summary>
	private static readonly HttpClient HttpClient;

	/// <summary>
	/// Code given to callers when the reply body cannot be turned into a Result&lt;T&gt;, kept
	/// apart from "RequestTimeout", which means the send itself failed.
	/// </summary>
	private static String UnknownErrorCode;
	
	static ByHttpClient() {
		HttpClient = new HttpClient();
		UnknownErrorCode = "0000";
		
		// A send running past 10 seconds is cancelled, which the request methods see as IsCanceled
		// and report as a timeout result.
		HttpClient.Timeout = TimeSpan.FromSeconds(10);

		// These two headers are added once here and sent with every request.
		HttpClient.DefaultRequestHeaders.Add("sc", "2");
		HttpClient.DefaultRequestHeaders.Add("v", "P256");
	}

	/// <summary>
	/// 更新HttpClient的Token
	/// </summary>
	/// <param name="token">新的token</param>
	public static void ResetToken(String token) {
		// Remove before Add keeps a single token value; Add alone would add a second value to the
		// existing header.
		try {
			HttpClient.DefaultRequestHeaders.Remove("token");
			HttpClient.DefaultRequestHeaders.Add("token", token);
		} catch(Exception e) {
            App.log.Error(e.Message);
            App.log.Error(e.StackTrace);
        }
	}

	/// <summary>
	/// Copies per-call headers onto this one request only, so unlike the default headers they do
	/// not carry over to later calls; null or empty means nothing is added.
	/// </summary>
	private static void SetDefaultHeader(HttpRequestMessage request, Dictionary<String, String> headers) {
		if(headers == null || headers.Count <= 0) {
			return;
		}
		
		foreach(KeyValuePair<String, String> header in headers) {
			request.Headers.Add(header.Key, header.Value);
		}
	}

	/// <summary>
	/// 处理HTTP请求中的错误
	/// </summary>
	/// <typeparam name="T">请求的数据类型</typeparam>
	/// <param name="result">请求结果</param>
	/// <param name="owner">拥有者</param>
	/// <param name="shadowInOwner">阴影遮罩</param>
	public static void HandleErrorMessage<T>(this Result<T> result, Window owner, Boolean shadowInOwner = false) {
		// Extension on any Result<T> that picks a reaction by Code; a null result or owner does
		// nothing.
		if(result == null || owner == null) {
			return;
		}
		
		if(result.Code == "RequestTimeout") {
			MessageWindow messageWindow = new MessageWindow("网络异常！", false, false, owner, MessageType.Info);
			messageWindow.ShowDialog(shadowInOwner);

			return;
		}

		if(result.Code == "sync.000000") {
			MessageWindow messageWindow = new MessageWindow("操作失败  请重新操作！", false, false, owner, MessageType.Error);
			messageWindow.ShowDialog(shadowInOwner);

			return;
		}

		// Shows the notice, opens a fresh LoginWindow and, if the sale window is open, logs it
		// out; this is the code DoLoginWhenSessionTimeout returns when its relogin fails.
		if(result.Code == "session.000000") {
			try {
				// 判断用户会话是否失效
				MessageWindow messageWindow = new MessageWindow("会话失效  请重新登录！", false, false, owner, MessageType.Info);
				messageWindow.ShowDialog();

				LoginWindow loginWindow = new LoginWindow();
				loginWindow.Show();

				if(ClearUtils.IsSaleWindowOn) {
					SaleWindow.Current.DoLogoutAndClose();
				}
			} catch(Exception e) {
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }

            return;
		}

		// No dialog here: the open sale window clears its data and restarts, or the login window
		// returns to tenant login.
		if(result.Code == "account_clear.000001") {
			// 判断账户是否已清空
			try {
				if(ClearUtils.IsSaleWindowOn) {
					SaleWindow.Current.ClearDataAndRestart();
				} else if(ClearUtils.IsLoginWindowOn) {
					LoginWindow.Current.ClearAndShowTenantLogin();
				}
			} catch(Exception e) {
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }

			return;
		}

		// Every other code, success codes included, shows result.Message as an info dialog.
		MessageWindow owmn = new MessageWindow(result.Message, false, false, owner, MessageType.Info);
		owmn.ShowDialog(shadowInOwner);
	}

	/// <summary>
	/// 返回连接超时的结果
	/// </summary>
	/// <typeparam name="T">参数类型</typeparam>
	/// <param name="resetNetworkStatus">是否重置网络状态，这取决于连接是否为数据中心</param>
	/// <returns>连接超时的错误结果</returns>
	private static Result<T> TimeoutResult<T>(Boolean resetNetworkStatus) {
		// Builds the result for a failed or skipped send; it can mark the network down only while
		// the sale window is open and the caller asks for it.
		Result<T> result = new Result<T>();
		result.Code = "RequestTimeout";
		result.Message = "网络异常！";

		if(ClearUtils.IsSaleWindowOn) {
			if(resetNetworkStatus) {
				TimeInterval.GetInstance().NetWorkStatus = false;
			}
		}

		return result;
	}

	/// <summary>
	/// 不带token的GET请求
	/// </summary>
	/// <typeparam name="T">期望后端服务器返回的类型 必须和服务器返回的类型一致</typeparam>
	/// <param name="url">路径</param>
	/// <param name="headers">请求头</param>
	/// <returns>返回正确的结果，枚举为1，否则返回错误提示</returns>
	public static Result<T> GetWithoutToken<T>(String url, Dictionary<String, String> headers = null) {
		// Same flow as Get, but a login.000000 or sync.000000 reply is returned as is, with no
		// relogin or sync; default headers, including any token, are still sent.
		if(!NetWorkStatus.IsConnect) {
			return TimeoutResult<T>(true);
		}

		// MakeUrl runs before the send, so the StartsWith check below compares an absolute URL.
		url = MakeUrl(url);
		var request = new HttpRequestMessage(HttpMethod.Get, url);

		SetDefaultHeader(request, headers);
		
		var responseTask = HttpClient.SendAsync(request);
		// WaitAny blocks the calling thread until the task ends without throwing on fault or
		// cancel, so the IsCanceled/IsFaulted check can turn both into a result.
		Task.WaitAny(responseTask);
		if(responseTask.IsCanceled || responseTask.IsFaulted) {
			// Only a call to the configured base URL marks the network down; for example "orders"
			// became base + "/api/orders" and passes, while an absolute URL to another host does
			// not.
			return TimeoutResult<T>(url.StartsWith(SystemParam.GetUrl()));
		}
		
		var response = responseTask.Result;
		// The HTTP status is not checked; any body is parsed, and a non-JSON body lands in the
		// catch below as UnknownErrorCode.
		var jsonStr = response.Content.ReadAsStringAsync().Result;

		Result<T> result;
		try {
			// A reply that parses counts as proof the server is reachable and sets the shared
			// network flag back to true.
			result = JsonConvert.DeserializeObject<Result<T>>(jsonStr);
			TimeInterval.GetInstance().NetWorkStatus = true;
		} catch(Exception e) {
            App.log.Error(e.Message);
            App.log.Error(e.StackTrace);

            result = new Result<T>();
            result.Code = UnknownErrorCode;
            result.Message = "连接异常！";

            return result;
		}

		// Deserialization can return null without throwing, so this gives callers a non-null
		// result with UnknownErrorCode.
		if(result == null) {
			result = new Result<T>();
            result.Code = UnknownErrorCode;
            result.Message = "连接异常！";

            return result;
		}

		return result;
	}

	/// <summary>
	/// 带token的GET请求
	/// </summary>
	/// <typeparam name="T">期望后端服务器返回的类型 必须和服务器返回的类型一致</typeparam>
	/// <param name="url">路径</param>
	/// <param name="headers">请求头</param>
	/// <param name="isCheckToken">是否需要重新把token拿回来，默认为true，登录界面为false</param>
	/// <returns>返回正确的结果，枚举为1，否则返回错误提示</returns>
	public static Result<T> Get<T>(String url, Dictionary<String, String> headers = null, Boolean isCheckToken = true) {
		if(!NetWorkStatus.IsConnect) {
			return TimeoutResult<T>(true);
		}

		url = MakeUrl(url);
		var request = new HttpRequestMessage(HttpMethod.Get, url);

		SetDefaultHeader(request, headers);
		
		var responseTask = HttpClient.SendAsync(request);
		Task.WaitAny(responseTask);
		if(responseTask.IsCanceled || responseTask.IsFaulted) {
			return TimeoutResult<T>(url.StartsWith(SystemParam.GetUrl()));
		}
		
		var response = responseTask.Result;
		var jsonStr = response.Content.ReadAsStringAsync().Result;

		Result<T> result;
		try {
			result = JsonConvert.DeserializeObject<Result<T>>(jsonStr);
			TimeInterval.GetInstance().NetWorkStatus = true;
		} catch(Exception e) {
            App.log.Error(e.Message);
            App.log.Error(e.StackTrace);

            result = new Result<T>();
			result.Code = UnknownErrorCode;
			result.Message = "连接异常！";

            return result;
		}

		if(result == null) {
			result = new Result<T>();
            result.Code = UnknownErrorCode;
            result.Message = "连接异常！";

            return result;
		}

		// With isCheckToken false (the login screen and the replay after relogin) the login.000000
		// result is returned to the caller instead.
		if(result.Code == "login.000000") {
			// 判断是否需要重新登录
			if(isCheckToken) {
				return DoLoginWhenSessionTimeout<T>(url, null, headers, "GET");
			}
		}

		// DoSync is started and the same sync.000000 result is still returned, so
		// HandleErrorMessage can still show its dialog.
		if(result.Code == "sync.000000") {
			SyncService.DoSync();
		}

		return result;
	}

	/// <summary>
	/// 移除token
	/// </summary>
	public static void RemoveToken() {
		HttpClient.DefaultRequestHeaders.Remove("token");
	}

	/// <summary>
	/// POST请求
	/// </summary>
	/// <typeparam name="T">要求后端服务返回的类型  必须和后端服务返回的类型一致</typeparam>
	/// <param name="url">请求路径</param>
	/// <param name="obj">请求的数据 如果为get请求则传参</param>
	/// <param name="headers">请求头</param>
	/// <param name="isCheckToken">是否需要重新把token拿回来，默认为true，登录界面为false</param>
	/// <returns>返回正确的结果，枚举为1，否则返回错误提示</returns>
	public static Result<T> Post<T>(String url, Object obj, Dictionary<String, String> headers = null, Boolean isCheckToken = true) {
		// Unlike Get, the reply is parsed with NullValueHandling.Ignore, so JSON nulls leave
		// Result fields at their constructed values.
		if(!NetWorkStatus.IsConnect) {
			return TimeoutResult<T>(true);
		}

		url = MakeUrl(url);
		var request = new HttpRequestMessage(HttpMethod.Post, url) {
			Content = GenerateHttpContent(obj)
		};

		SetDefaultHeader(request, headers);
		
		var responseTask = HttpClient.SendAsync(request);
		Task.WaitAny(responseTask);
		if(responseTask.IsCanceled || responseTask.IsFaulted) {
			return TimeoutResult<T>(url.StartsWith(SystemParam.GetUrl()));
		}
		
		var response = responseTask.Result;

		// 判断是否需要更新 token
		IEnumerable<String> tokens = null;
		// A token header on any Post reply replaces the shared token; the relogin in
		// DoLoginWhenSessionTimeout gets its new token through this path before the replay.
		bool success = response.Headers.TryGetValues("token", out tokens);
		if(success) {
			// The logout call is started before the header swap and is not awaited.
			SendWithoutResponse("/tenant/logout", null, "POST");
			
			try {
				// Only the first header value is used; the break leaves the loop after one swap.
				foreach(String t in tokens) {
					HttpClient.DefaultRequestHeaders.Remove("token");
					HttpClient.DefaultRequestHeaders.Add("token", t);

					break;
				}
			} catch(Exception e) {
                App.log.Error(e.Message);
                App.log.Error(e.StackTrace);
            }
		}
		
		var jsonStr = response.Content.ReadAsStringAsync().Result;

		Result<T> result;
		try {
			result = JsonConvert.DeserializeObject<Result<T>>(jsonStr, new JsonSerializerSettings {
				NullValueHandling = NullValueHandling.Ignore
			});
			TimeInterval.GetInstance().NetWorkStatus = true;
		} catch(Exception e) {
            App.log.Error(e.Message);
            App.log.Error(e.StackTrace);

            result = new Result<T>();
            result.Code = UnknownErrorCode;
            result.Message = "连接异常！";

            return result;
		}

		if(result == null) {
			result = new Result<T>();
            result.Code = UnknownErrorCode;
            result.Message = "连接异常！";

            return result;
		}

		if(result.Code == "login.000000") {
			// 判断是否需要重新登录
			if(isCheckToken) {
				// The relogin itself goes through Post with isCheckToken false, so a second
				// login.000000 reply does not start another relogin.
				return DoLoginWhenSessionTimeout<T>(url, obj, headers, "POST");
			}
		}

		if(result.Code == "sync.000000") {
			SyncService.DoSync();
		}

		return result;
	}

	/// <summary>
	/// 发送PUT请求
	/// </summary>
	/// <typeparam name="T">返回的数据的类型 必须和后台服务返回的类型一致</typeparam>
	/// <param name="url">请求路径</param>
	/// <param name="obj">请求参数 用于实体对象</param>
	/// <param name="headers">请求头</param>
	/// <param name="isCheckToken">是否需要重新把token拿回来，默认为true，登录界面为false</param>
	/// <returns>返回正确的结果，枚举为1，否则返回错误提示</returns>
	public static Result<T> Put<T>(String url, Object obj, Dictionary<String, String> headers = null, Boolean isCheckToken = true) {
		// Same flow as Post, without the token header check on the reply.
		if(!NetWorkStatus.IsConnect) {
			return TimeoutResult<T>(true);
		}

		url = MakeUrl(url);
		var request = new HttpRequestMessage(HttpMethod.Put, url) {
			Content = GenerateHttpContent(obj)
		};

		SetDefaultHeader(request, headers);
		
		var responseTask = HttpClient.SendAsync(request);
		Task.WaitAny(responseTask);
		if(responseTask.IsCanceled || responseTask.IsFaulted) {
			return TimeoutResult<T>(url.StartsWith(SystemParam.GetUrl()));
		}
		
		var response = responseTask.Result;
		var jsonStr = response.Content.ReadAsStringAsync().Result;

		Result<T> result;
		try {
			result = JsonConvert.DeserializeObject<Result<T>>(jsonStr, new JsonSerializerSettings {
				NullValueHandling = NullValueHandling.Ignore
			});
			TimeInterval.GetInstance().NetWorkStatus = true;
		} catch(Exception e) {
            App.log.Error(e.Message);
            App.log.Error(e.StackTrace);

            result = new Result<T>();
            result.Code = UnknownErrorCode;
            result.Message = "连接异常！";

            return result;
		}

		if(result == null) {
			result = new Result<T>();
            result.Code = UnknownErrorCode;
            result.Message = "连接异常！";

            return result;
		}

		if(result.Code == "login.000000") {
			// 判断是否需要重新登录
			if(isCheckToken) {
				return DoLoginWhenSessionTimeout<T>(url, obj, headers, "PUT");
			}
		}

		if(result.Code == "sync.000000") {
			SyncService.DoSync();
		}

		return result;
	}

	/// <summary>
	/// 发送PATCH请求
	/// </summary>
	/// <typeparam name="T">返回的数据的类型 必须和后台服务返回的类型一致</typeparam>
	/// <param name="url">请求路径</param>
	/// <param name="obj">请求参数 用于实体对象</param>
	/// <param name="headers">请求头</param>
	/// <param name="isCheckToken">是否需要重新把token拿回来，默认为true，登录界面为false</param>
	/// <returns>返回正确的结果，枚举为1，否则返回错误提示</returns>
	public static Result<T> Patch<T>(String url, Object obj, Dictionary<String, String> headers = null, Boolean isCheckToken = true) {
		// Same flow as Put, sent with the PATCH verb.
		if(!NetWorkStatus.IsConnect) {
			return TimeoutResult<T>(true);
		}

		url = MakeUrl(url);
		var request = new HttpRequestMessage(new HttpMethod("PATCH"), url) {
			Content = GenerateHttpContent(obj)
		};

		SetDefaultHeader(request, headers);
		
		var responseTask = HttpClient.SendAsync(request);
		Task.WaitAny(responseTask);
		if(responseTask.IsCanceled || responseTask.IsFaulted) {
			return TimeoutResult<T>(url.StartsWith(SystemParam.GetUrl()));
		}
		
		var response = responseTask.Result;
		var jsonStr = response.Content.ReadAsStringAsync().Result;

		Result<T> result;
		try {
			result = JsonConvert.DeserializeObject<Result<T>>(jsonStr, new JsonSerializerSettings {
				NullValueHandling = NullValueHandling.Ignore
			});
			TimeInterval.GetInstance().NetWorkStatus = true;
		} catch(Exception e) {
            App.log.Error(e.Message);
            App.log.Error(e.StackTrace);

            result = new Result<T>();
            result.Code = UnknownErrorCode;
            result.Message = "连接异常！";

            return result;
		}

		if(result == null) {
			result = new Result<T>();
            result.Code = UnknownErrorCode;
            result.Message = "连接异常！";

            return result;
		}

		if(result.Code == "login.000000") {
			// 判断是否需要重新登录
			if(isCheckToken) {
				return DoLoginWhenSessionTimeout<T>(url, obj, headers, "PATCH");
			}
		}

		if(result.Code == "sync.000000") {
			SyncService.DoSync();
		}

		return result;
	}

	/// <summary>
	/// 发送DELETE请求
	/// </summary>
	/// <typeparam name="T">返回的数据的类型 必须和后台服务返回的类型一致</typeparam>
	/// <param name="url">请求路径</param>
	/// <param name="obj">请求参数 用于实体对象</param>
	/// <param name="headers">请求头</param>
	/// <param name="isCheckToken">是否需要重新把token拿回来，默认为true，登录界面为false</param>
	/// <returns>返回正确的结果，枚举为1，否则返回错误提示</returns>
	public static Result<T> Delete<T>(String url, Object obj, Dictionary<String, String> headers = null, Boolean isCheckToken = true) {
		// Same flow as Put, but the DELETE request carries a JSON body from obj.
		if(!NetWorkStatus.IsConnect) {
			return TimeoutResult<T>(true);
		}

		url = MakeUrl(url);
		var request = new HttpRequestMessage(HttpMethod.Delete, url) {
			Content = GenerateHttpContent(obj)
		};

		SetDefaultHeader(request, headers);
		
		var responseTask = HttpClient.SendAsync(request);
		Task.WaitAny(responseTask);
		if(responseTask.IsCanceled || responseTask.IsFaulted) {
			return TimeoutResult<T>(url.StartsWith(SystemParam.GetUrl()));
		}
		
		var response = responseTask.Result;
		var jsonStr = response.Content.ReadAsStringAsync().Result;

		Result<T> result;
		try {
			result = JsonConvert.DeserializeObject<Result<T>>(jsonStr, new JsonSerializerSettings {
				NullValueHandling = NullValueHandling.Ignore
			});
			TimeInterval.GetInstance().NetWorkStatus = true;
		} catch(Exception e) {
            App.log.Error(e.Message);
            App.log.Error(e.StackTrace);

            result = new Result<T>();
            result.Code = UnknownErrorCode;
            result.Message = "连接异常！";

            return result;
		}

		if(result == null) {
			result = new Result<T>();
            result.Code = UnknownErrorCode;
            result.Message = "连接异常！";

            return result;
		}

		if(result.Code == "login.000000") {
			// 判断是否需要重新登录
			if(isCheckToken) {
				return DoLoginWhenSessionTimeout<T>(url, obj, headers, "DELETE");
			}
		}

		if(result.Code == "sync.000000") {
			SyncService.DoSync();
		}

		return result;
	}

	/// <summary>
	/// 发送不带响应的请求
	/// </summary>
	/// <param name="url">请求路径</param>
	/// <param name="obj">请求数据</param>
	/// <param name="method">请求方式</param>
	public static void SendWithoutResponse(String url, Object obj, String method) {
		// Starts the send and returns without waiting, so the reply and any failure go unseen; it
		// skips the offline check that the other request methods make.
		url = MakeUrl(url);

		// Only these four verbs send anything; any other string, "PUT" included, does nothing, and
		// GET ignores obj.
		switch(method) {
			case "POST":
				HttpClient.PostAsync(url, GenerateHttpContent(obj));

                break;

			case "GET":
				HttpClient.GetAsync(url);

                break;

            case "PATCH":
				var requestPATCH = new HttpRequestMessage(new HttpMethod("PATCH"), url);
				requestPATCH.Content = GenerateHttpContent(obj);

				HttpClient.SendAsync(requestPATCH);

                break;

            case "DELETE":
				var requestDELETE = new HttpRequestMessage(new HttpMethod("DELETE"), url);
				requestDELETE.Content = GenerateHttpContent(obj);

				HttpClient.SendAsync(requestDELETE);

                break;
		}
	}

	/// <summary>
	/// 得到请求路径
	/// </summary>
	/// <param name="url">路径地址</param>
	/// <returns>拼接/api的url</returns>
	private static String MakeUrl(String url) {
		if(url.ToLower().StartsWith("http")) {
			return url;
		}

		if(!url.StartsWith("/")) {
			url = "/" + url;
		}

		// For example "order/list" becomes base + "/api/order/list"; a path already starting with
		// "/" gets no second slash.
		return SystemParam.GetUrl() + "/api" + url;
	}

	/// <summary>
	/// 得到客户端登录的请求路径
	/// </summary>
	/// <param name="url">路径地址</param>
	/// <returns>拼接/api的url</returns>
	public static string MakeClientLoginUrl(string url) {
        // Same rules as MakeUrl, but public.
        if (url.ToLower().StartsWith("http")) {
            return url;
        }

        if (!url.StartsWith("/")) {
            url = "/" + url;
        }

        return SystemParam.GetUrl() + "/api" + url;
    }

	/// <summary>
	/// 得到HttpContent 并设置正确的字符集
	/// </summary>
	/// <param name="obj">数据</param>
	/// <returns>HttpContent</returns>
	private static HttpContent GenerateHttpContent(Object obj) {
		// A null obj gives an empty body that is still labelled application/json with utf-8.
		String jsonStr = "";
		if(obj != null) {
			// Property names go out in camelCase (OrderNo as "orderNo"), null properties are left
			// out, and DateTime values are written as year-month-day hour:minute:second in 24-hour
			// form.
			JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings() {
				ContractResolver = new CamelCasePropertyNamesContractResolver(),
				DateFormatString = "yyyy'-'MM'-'dd' 'HH':'mm':'ss",
				NullValueHandling = NullValueHandling.Ignore
			};
			jsonStr = JsonConvert.SerializeObject(obj, Formatting.Indented, jsonSerializerSettings);
		}
		
		HttpContent content = new StringContent(jsonStr);
		content.Headers.ContentType = new MediaTypeHeaderValue("application/json") {
                    CharSet = "utf-8"
		};

		return content;
	}

	/// <summary>
	/// Logs in again as the employee whose code is cached in employee_code, then replays the first
	/// request once.
	/// </summary>
	private static Result<T> DoLoginWhenSessionTimeout<T>(String url, Object obj, Dictionary<String, String> headers, String method) {
		TenantAuth auth = new TenantAuth();

		String employeeCode = ParamCacheUtils.Get("employee_code", "t_system_param");
		// The employee password comes from the local SQLite t_employee table, not from the server.
		List<Employee> employees = SqliteHelper.Instance.Query<Employee>("select * from t_employee where employee_code = @employeeCode", new SQLiteParameter[] { new SQLiteParameter("@employeeCode", employeeCode) });
		// With no local employee row no login is tried, and code "2" is returned.
		if(employees == null || employees.Count == 0) {
			return new Result<T>() {
				Code = "2",
				Message = "账户异常  请重新登录！"
			};
		}
		
		Employee employee = employees[0];
		auth.Username = SystemParam.Get("username");
		auth.Password = SystemParam.Get("password");
		auth.EmployeeCode = employeeCode;
		auth.EmployeePassword = employee.Password;
		auth.Device = "P@" + SystemParam.Get("mac");
		
		// Passing false keeps this login out of the relogin path if it gets login.000000.
		var result2 = Post<TenantLoginRes>("/tenant/client/employee/login", auth, null, false);

		// Code "1" is treated as login success.
		if(result2.Code == "1") {
            // 上报班次信息
            Task.Run(() => {
                ShiftService.UploadShift();
            });
            
            TenantLoginRes data2 = result2.Data;

			// login_time is set only when it is blank, preferring the server's LoginTime and
			// otherwise the reply's SysTime.
			if(String.IsNullOrWhiteSpace(SystemParam.Get("login_time"))) {
                SystemParam.Set("login_time", data2 != null && !String.IsNullOrWhiteSpace(data2.LoginTime) ? data2.LoginTime : result2.SysTime);
			}

			// 重新把请求发送一遍
			switch(method) {
				case "GET":
					return Get<T>(url, headers, false);
				case "POST":
					return Post<T>(url, obj, headers, false);
				case "PATCH":
					return Patch<T>(url, obj, headers, false);
				case "DELETE":
					return Delete<T>(url, obj, headers, false);
				case "PUT":
					return Put<T>(url, obj, headers, false);
			}

			// Reached only for a method string that no case matches; it gives an empty Result<T>.
			return new Result<T>();
		} else if(result2.Code == "account_clear.000001") {
			return new Result<T>() {
				Code = "account_clear.000001",
				Message = "账户已清空  请重新登录！"
			};
		} else {
			// Any other failure comes back as session.000000, which HandleErrorMessage answers by
			// opening the login window.
			return new Result<T>() {
				Code = "session.000000",
				Message = "会话失效  请重新登录！"
			};
		}
	}
}
}
