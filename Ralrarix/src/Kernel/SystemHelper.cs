using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Windows.Threading;
using Newtonsoft.Json;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.Kernel
{
    /// <summary>
    /// 系统功能助手，平台无关的系统功能相关工具
    /// </summary>
    public class SystemHelper
    {
        /// <summary>
        /// 返回空对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T NullObject<T>() where T:class
        {
            return null;
        }

        /// <summary>
        /// 创建指定类型对象实例
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="objectTypeName"></param>
        /// <returns></returns>
        public static T NewObject<T>(string objectTypeName) where T:new()
        {
            // The instance comes only from the parameterless constructor of T.
            return new T();
        }

        /// <summary>
        /// NewList
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="src"></param>
        /// <returns></returns>
        public static List<T> NewList<T>(T[] src)
        {
            // A null array yields an empty list rather than null, so callers can iterate the
            // result without a check.
            if (src != null)
            {
                return new List<T>(src);
            }
            return new List<T>();
        }

        /// <summary>
        /// 转换类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T CastObject<T>(object obj) where T:class
        {
            // Returns null when obj is null or is not a T; it never throws on a type mismatch.
            return obj as T;
        }

        /// <summary>
        /// 查询对象指定接口实现
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="b"></param>
        /// <returns></returns>
        public static T QueryInterface<T>(object b) where T : class
        {
            return b as T;
        }
        /// <summary>
        /// double转int
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static int ToInt(double val)
        {
            // The cast truncates toward zero, so 2.9 gives 2 and -2.9 gives -2, with no rounding.
            return (int)val;
        }

        /// <summary>
        /// float转int
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static int ToInt(float val)
        {
            return (int)val;
        }

        public static int ToInt(object val)
        {
            try
            {
                // Any failure in conversion or parsing is swallowed and reported as 0, so a 0
                // result cannot be told apart from a real zero.
                return NumberHelper.ToInt(ConvertHelper.ToSafeString(val));
            }
            catch (Exception)
            {

                return 0;
            }
        }
        public static object ConvertDateTime(string strValue)
        {
            DateTime t;
            // When parsing fails, t stays DateTime.MinValue, and that boxed value is returned
            // instead of null.
            DateTime.TryParse(strValue, out t);
            return t;
        }

        /// <summary>
        /// 字符数组指定片段转int
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="start"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static int CharArrayToInt(char[] buf, int start, int count)
        {
            // Throws when the slice is out of range, is not an integer, or overflows int.
            return int.Parse(new string(buf, start, count));
        }
        /// <summary>
        /// 定时重复
        /// </summary>
        /// <param name="func"></param>
        /// <param name="timeMs"></param>
        public static void SetInterval(Action func, int timeMs)
        {
            
        }

        /// <summary>
        /// 自动移除定时器的定时重复
        /// </summary>
        /// <param name="func"></param>
        /// <param name="timeMs"></param>
        public static void SetTimeOut(Action func, int timeMs)
        {
            // A DispatcherTimer ticks on the dispatcher of the calling thread, so func runs on
            // that thread and needs a running dispatcher.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, timeMs);
            // The stop handler is added first and so runs before func on the first tick, which
            // makes the callback fire once even if func throws.
            timer.Tick += delegate(object s, EventArgs args) { timer.Stop();  };
            timer.Tick += delegate(object s, EventArgs args) { func(); };
            timer.Start();
        }

        /// <summary>
        /// 取的枚举器中所有元素构成的列表
        /// </summary>
        /// <param name="enumerable"></param>
        /// <returns></returns>
        public static List<object> EnumerableToList(IEnumerable enumerable)
        {
            List<object> items = new List<object>();
            if (enumerable != null)
            {
                foreach (object obj in enumerable)
                {
                    items.Add(obj);
                }
            }
            return items;
        }

        /// <summary>
        /// 获取本机IP
        /// </summary>
        /// <returns></returns>
        public static string GetLocalHostIp()
        {
            // Only the first IPv4 address in the order the resolver returns is used.
            IPAddress[] ips = Dns.GetHostAddresses(Dns.GetHostName()); //Dns.GetHostName()得到主机名         
            foreach (IPAddress ip in ips)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return "http://" + ip.ToString();
                }
            }
            return "";
        }

        /// <summary>
        /// 创建对象
        /// </summary>
        /// <param name="objectType"></param>
        /// <param name="className"></param>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        public static object CreateFromJson(Type objectType, string className, string jsonString)
        {
            // Deserialization is done by Newtonsoft.Json into objectType.
            return JsonConvert.DeserializeObject(jsonString, objectType);
        }

        /// <summary>
        /// 从Json字符串拷贝对象中的Public实例属性
        /// </summary>
        /// <param name="destObject"></param>
        /// <param name="srcJsonString"></param>
        /// <returns></returns>
        public static void CopyAttrFromJson(object destObject,string srcJsonString)
        {
            
        }
        /// <summary>
        /// 获取对象的JSON序列化描述字符串
        /// </summary>
        /// <param name="destObject"></param>
        /// <returns></returns>
        public static string ToJsonString(object destObject)
        {
            // Serialized with Newtonsoft.Json default settings.
            return JsonConvert.SerializeObject(destObject);
        }
    }
}
