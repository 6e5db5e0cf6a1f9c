/*
 * Builds classes at run time with Reflection.Emit so that dictionaries or name-to-type tables can
 * be presented as objects with real properties. GetTypeBuilder starts a new type derived from
 * NotifyPropertyClassRoot in a fresh dynamic assembly, CreateProperty adds a field-backed property
 * whose setter calls NotifyPropertyChanged, and CreateType finishes the type before Activator
 * creates instances. ToListDataSource takes its property set from the first dictionary, and
 * GenerateArray fills one object per dictionary. The by-name accessors treat an unknown property
 * name as absent rather than throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.RegularExpressions;

namespace Ralrarix.Kernel.Helper
{
    /// <summary>
    ///  数据源类型，可以将Dictionary列表转成NotifyPropertyClassRoot列表
    /// </summary>
    public static class DataSourceHelper
    {
        // 使用正则表达式验证属性名的形式
        private static readonly Regex PropertNameRegex = new Regex(@"^[A-Za-z]+[A-Za-z1-9_]*$", RegexOptions.Singleline);

        /// <summary>
        /// 从字典类型生成类型的方法，键是字符串表示什么是键值
        /// </summary>
        public static List<object> ToListDataSource(IEnumerable<IDictionary<string, object>> list)
        {
            // A null sequence gives an empty list.
            if (list == null)
            {
                return new List<object>();
            }

            // Only the first element is read here, cast to the non-generic IDictionary so that its
            // pairs can be enumerated as DictionaryEntry. An empty sequence ends at the notEmpty
            // check, and a null first element throws.
            IDictionary template = null;
            bool notEmpty = false;
            foreach (IDictionary dict in list)
            {
                notEmpty = true;
                template = dict;
                break;
            }
            if (!notEmpty)
            {
                return new List<object>();
            }
            if (template == null)
            {
                throw new ArgumentException("IDictionary entry cannot be null");
            }

            // Property types come from the first dictionary's values, with null values typed as
            // object: {"Name": "a", "Age": 3} gives a string Name and an int Age.
            TypeBuilder typeBuilder = GetTypeBuilder();
            foreach (DictionaryEntry entry in template)
            {
                CreateProperty(typeBuilder, Convert.ToString(entry.Key), entry.Value == null ? typeof(Object) : entry.Value.GetType());
            }
            // CreateType seals the type, so every property must be added before this call.
            return GenerateArray(typeBuilder.CreateType(), list, template);
        }

        /// <summary>
        /// 创建对象，类型在运行时动态创建，效率有点问题
        /// </summary>
        public static object CreatePropertyObject(string propertyName, Type propertyType)
        {
            // Every call emits a new assembly and type, even when given the same name and type
            // again.
            TypeBuilder typeBuilder = GetTypeBuilder();
            CreateProperty(typeBuilder, propertyName, propertyType);
            return Activator.CreateInstance(typeBuilder.CreateType());
        }

        /// <summary>
        /// 创建对象，类型在运行时动态创建，效率有点问题
        /// </summary>
        public static object CreatePropertyObject(Hashtable<string, Type> propertyDefines)
        {
            TypeBuilder typeBuilder = GetTypeBuilder();
            foreach (string key in propertyDefines.Keys)
            {
                CreateProperty(typeBuilder, key, propertyDefines[key]);
            }
            return Activator.CreateInstance(typeBuilder.CreateType());
        }

        /// <summary>
        /// 创建对象，类型在运行时动态创建，效率有点问题
        /// </summary>
        public static object CreatePropertyObject(List<PropertyTypeInfo> typeInfos)
        {
            // The name-to-type pairs are gathered into the table form, then passed to the overload
            // above.
            Hashtable<string, Type> propertyDefines = new Hashtable<string, Type>();
            foreach (PropertyTypeInfo typeInfo in typeInfos)
            {
                propertyDefines[typeInfo.Name] = typeInfo.Type;
            }
            return CreatePropertyObject(propertyDefines);
        }

        /// <summary>
        /// 设置属性值，属性名使用字符串表示
        /// </summary>
        public static void SetPropertyValue(object obj, string propertyName, object propertyValue)
        {
            // GetProperty(string) finds only public properties, and an unknown name is ignored
            // without error.
            PropertyInfo pi = obj.GetType().GetProperty(Convert.ToString(propertyName));
            if (pi != null)
            {
                pi.SetValue(obj, propertyValue, null);
            }
        }

        /// <summary>
        /// 是否有此字段
        /// </summary>
        public static bool HasProperty(object obj, string propertyName)
        {
            return obj.GetType().GetProperty(Convert.ToString(propertyName)) != null;
        }

        /// <summary>
        /// 获取属性值，属性名使用字符串表示
        /// </summary>
        public static object GetPropertyValue(object obj, string propertyName)
        {
            // Null is returned both for an unknown name and for a property whose value is null.
            PropertyInfo pi = obj.GetType().GetProperty(Convert.ToString(propertyName));
            if (pi != null)
            {
                return pi.GetValue(obj, null);
            }
            return null;
        }

        /// <summary>
        /// 获取属性值的字符串形式，属性名使用字符串表示
        /// </summary>
        public static string GetPropertyStringValue(object obj, string propertyName)
        {
            // Returns "" both when the property is missing and when its value is null.
            object val = GetPropertyValue(obj, propertyName);
            if (val != null)
            {
                return val.ToString();
            }
            return "";
        }

        /// <summary>
        /// 生成数据对象
        /// </summary>
        private static List<object> GenerateArray(Type objectType, IEnumerable<IDictionary<string, object>> list, IDictionary firstDict)
        {
            List<object> items = new List<object>();
            foreach (IDictionary<string, object> source in list)
            {
                // Every element must be non-null; a null one throws partway through, and the
                // objects built so far are discarded.
                if (source == null)
                {
                    throw new ArgumentException("IDictionary entry cannot be null");
                }

                // 创建对象并赋值
                Object targetObject = Activator.CreateInstance(objectType);

                // 添加属性并设置值
                foreach (DictionaryEntry entry in firstDict)
                {
                    // Only the first dictionary's keys are looked up, so keys that appear only in
                    // later dictionaries are ignored, and a null value leaves the property at its
                    // default.
                    if (source[(String)entry.Key] != null)
                    {
                        PropertyInfo objPropertyInfo = objectType.GetProperty(Convert.ToString(entry.Key));
                        ((NotifyPropertyClassRoot)targetObject).LockNotify();
                        // ChangeType converts to the type fixed by the first dictionary, so a
                        // later int 7 for a long property is stored as 7L. The setter runs between
                        // LockNotify and UnlockNotify on the base class.
                        objPropertyInfo.SetValue(targetObject, Convert.ChangeType(source[(String)entry.Key], objPropertyInfo.PropertyType, null), null);
                        ((NotifyPropertyClassRoot)targetObject).UnlockNotify();
                    }
                }

                // 添加对象
                items.Add(targetObject);
            }
            return items;
        }

        /// <summary>
        /// Counter behind the unique assembly and type names; the first number handed out is 1.
        /// </summary>
        private static int _nextAssemblyCode = 1;
        private static object _nextAssemblyCodeLock = new object();

        /// <summary>
        /// 动态产生新的程序集序号
        /// </summary>
        private static int NextAssemblyCode()
        {
            // The lock gives concurrent callers distinct numbers, so no two dynamic assemblies or
            // types share a name.
            lock (_nextAssemblyCodeLock)
            {
                return _nextAssemblyCode++;
            }
        }

        /// <summary>
        /// 生成增加类型的方法，每次产生新的编号类型
        /// </summary>
        private static TypeBuilder GetTypeBuilder()
        {
            // 依次产生动态程序集代码（递增），这个类型从NotifyPropertyClassRoot继承
            int code = NextAssemblyCode();
            // Code 3, for example, gives assembly "TempAssembly3" and type "TempType3".
            AssemblyName tempAssemblyName = new AssemblyName("TempAssembly" + code);
            // Run access keeps the assembly in memory only; it cannot be saved to disk.
            AssemblyBuilder assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(tempAssemblyName, AssemblyBuilderAccess.Run);
            ModuleBuilder moduleBuilder = assemblyBuilder.DefineDynamicModule("MainModule");
            // Deriving from NotifyPropertyClassRoot lets GenerateArray cast instances and lets the
            // emitted setters call NotifyPropertyChanged. Since no constructor is defined,
            // CreateType supplies a public default constructor that calls the base parameterless
            // one, and Activator.CreateInstance relies on it.
            TypeBuilder typeBuilder = moduleBuilder.DefineType("TempType" + code, TypeAttributes.Public | TypeAttributes.Class | TypeAttributes.AutoClass | TypeAttributes.AnsiClass | TypeAttributes.BeforeFieldInit | TypeAttributes.AutoLayout, typeof(NotifyPropertyClassRoot));

            // 无构造函数的版本，默认假定就有无参数的构造函数调用
            return typeBuilder;
        }

        /// <summary>
        /// 在生成的类型中添加属性，同时在设置器中添加属性变化通知事件
        /// </summary>
        private static void CreateProperty(TypeBuilder tb, string propertyName, Type propertyType)
        {
            // For the name "Age" this defines private field "_Age" and accessors get_Age and
            // set_Age; SpecialName marks those methods as property accessors.
            FieldBuilder fieldBuilder = tb.DefineField("_" + propertyName, propertyType, FieldAttributes.Private);
            PropertyBuilder propertyBuilder = tb.DefineProperty(propertyName, System.Reflection.PropertyAttributes.HasDefault, propertyType, null);

            MethodBuilder getmtdPropBuilder = tb.DefineMethod("get_" + propertyName,
                                                                MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig,
                                                                propertyType, Type.EmptyTypes);
            ILGenerator getIl = getmtdPropBuilder.GetILGenerator();
            // The getter loads this, reads the backing field and returns it.
            getIl.Emit(OpCodes.Ldarg_0);
            getIl.Emit(OpCodes.Ldfld, fieldBuilder);
            getIl.Emit(OpCodes.Ret);

            MethodBuilder setmtdPropBuilder = tb.DefineMethod("set_" + propertyName,
                                                                MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig,
                                                                null, new Type[] { propertyType });
            ILGenerator setIl = setmtdPropBuilder.GetILGenerator();
            // The setter stores the value first, so handlers of the notification see the new value
            // when they read the property.
            setIl.Emit(OpCodes.Ldarg_0);
            setIl.Emit(OpCodes.Ldarg_1);
            setIl.Emit(OpCodes.Stfld, fieldBuilder);
            // NotifyPropertyChanged is looked up by name on the base type and called non-virtually
            // with this and the property name as a string literal.
            MethodInfo callbackMethod = typeof(NotifyPropertyClassRoot).GetMethod("NotifyPropertyChanged");
            setIl.Emit(OpCodes.Ldarg_0);
            setIl.Emit(OpCodes.Ldstr, propertyName);
            setIl.Emit(OpCodes.Call, callbackMethod);
            setIl.Emit(OpCodes.Ret);

            // Without these links the property would have no visible getter or setter for
            // reflection or data binding.
            propertyBuilder.SetGetMethod(getmtdPropBuilder);
            propertyBuilder.SetSetMethod(setmtdPropBuilder);
        }
    }
}
