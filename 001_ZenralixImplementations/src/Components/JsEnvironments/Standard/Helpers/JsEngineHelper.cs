using System.Collections;
using Jint;
using Jint.Native;
using Jint.Native.Function;
using Jint.Native.Object;
using Jint.Runtime.Descriptors;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;

/// <summary>
/// The overloads without an engine create a new Engine on every call, so values from them belong to
/// a different engine than the one running a script; pass the script's engine where both must meet.
/// </summary>
public static class JsEngineHelper {
    /// <summary>
    ///     Неопределенное значение - JavaScript undefined
    /// </summary>
    public static JsValue JsUndefined => JsValue.Undefined;


    /// <summary>
    ///     Нулевое значение - JavaScript null.
    /// </summary>
    public static JsValue JsNull => JsValue.Null;


    /// <summary>
    ///     Из строфы JSON создает JS объект с четко сформированной структурой.
    /// </summary>
    /// <param name="json">строфа JSON для создания JS объекта</param>
    /// <returns>сформированный JS объект</returns>
    public static JsValue JsValueFromJson(this string json) {
        return JsValueFromJson(json, new Engine());
    }


    /// <summary>
    ///     Из строфы JSON создает JS объект с четко сформированной структурой.
    /// </summary>
    /// <param name="json">строфа JSON для создания JS объекта</param>
    /// <param name="engine">
    ///     специально выделенный JS движок для работы. Хотя здесь проблем быть не должно.
    ///     Предназначен для ситуаций, когда Engine уже существует.
    /// </param>
    /// <returns>сформированный JS объект</returns>
    public static JsValue JsValueFromJson(string json, Engine engine) {
        // Empty or null JSON yields undefined instead of letting JSON.parse throw.
        if (string.IsNullOrEmpty(json))
            return JsValue.Undefined;

        // JSON.parse is taken from the engine itself so the result is a native JS object of that
        // engine, then gets getValue added.
        var parse = engine.Evaluate("JSON.parse");
        var value = engine.Invoke(parse, json);

        return AddGetValueFunction(value, engine);
    }

    /// <summary>
    ///     из любого сложного объекта. Чаще всего DTO объектов, формирует обычный JS объект.
    ///     Объект содержит в себе все поля исходного объекта. Для них понятия properties (не функция).
    /// </summary>
    /// <param name="obj"> DTO или любой другой сложный объект</param>
    /// <returns>Сформированный обект</returns>
    public static JsValue JsValueFromObject(this object obj) {
        return JsValueFromObject(obj, new Engine());
    }


    /// <summary>
    ///     из любого сложного объекта. Чаще всего DTO объектов, формирует обычный JS объект.
    ///     Объект содержит в себе все поля исходного объекта. Для них понятия properties (не функция).
    /// </summary>
    /// <param name="obj"> DTO или любой другой сложный объект</param>
    /// <param name="engine">
    ///     специально выделенный JS движок для работы. Хотя здесь проблем быть не должно.
    ///     Предназначен для ситуаций, когда Engine уже существует.
    /// </param>
    /// <returns>Сформированный обект</returns>
    public static JsValue JsValueFromObject(object obj, Engine engine) {
        JsValue value = JsValue.Undefined;

        switch (obj) {
            // Only generic lists become JS arrays, each element converted recursively; non-generic
            // lists fall through to JsValue.FromObject.
            case IList list when list.GetType().IsGenericType:
                var genArray = list.Cast<object>().ToList()
                    .Select(v => JsValueFromObject(v, engine)).ToArray();

                value = engine.Intrinsics.Array.Construct(genArray);

                break;
            // Only a dictionary typed exactly as string to nullable object is copied key by key
            // into a fresh JS object; other dictionary types go to the default branch.
            case Dictionary<string, object?> dictionary:
                var dictObject = engine.Intrinsics.Object.Construct(Array.Empty<JsValue>());

                foreach (var (k, v) in dictionary)
                    dictObject.Set(k, JsValueFromObject(v, engine));

                value = dictObject;

                break;
            default:
                value = JsValue.FromObject(engine, obj);

                break;
        }

        // Every converted object, nested ones included, gets its own getValue, since the recursion
        // calls this method at each level.
        return AddGetValueFunction(value, engine);
    }


    /// <summary>
    ///     Добавляет метод для получения значения свойства.
    ///     Может не работать если вложенность все же крайне высока, Common JS все же предпочитает работу без нее.
    /// </summary>
    /// <param name="target">исходный объект</param>
    /// <param name="engine">
    ///     специально выделенный JS движок для работы. Хотя здесь проблем быть не должно.
    ///     Предназначен для ситуаций, когда Engine уже существует.
    /// </param>
    /// <returns>объект с функцией получения значения свойства</returns>
    private static JsValue AddGetValueFunction(JsValue target, Engine engine) {
        // Primitives and undefined are returned unchanged because they cannot hold a property.
        if (target == JsValue.Undefined || !target.IsObject()) return target;

        // The lambda captures target, so getValue always reads from the object it was attached to,
        // whatever this is at call time.
        Func<string, JsValue> getValueFunc = propName => target.AsObject().Get(propName);
        return AddFunction(target, "getValue", getValueFunc, engine);
    }


    /// <summary>
    ///     добавляет JS свойства объекту.
    /// </summary>
    /// <param name="target">целевой объект</param>
    /// <param name="key">имя добавляемого свойства</param>
    /// <param name="value">значание для добавления</param>
    /// <returns>модифицированный объект</returns>
    public static JsValue AddProperty(object target, string key, object value) {
        return AddProperty(target, key, value, new Engine());
    }

    /// <summary>
    ///     добавляет JS свойства объекту.
    /// </summary>
    /// <param name="target">целевой объект</param>
    /// <param name="key">имя добавляемого свойства</param>
    /// <param name="value">значание для добавления</param>
    /// <returns>модифицированный объект</returns>
    /// <param name="engine">
    ///     специально выделенный JS движок для работы. Хотя здесь проблем быть не должно.
    ///     Предназначен для ситуаций, когда Engine уже существует.
    /// </param>
    public static JsValue AddProperty(object target, string key, object value, Engine engine) {
        if (target is not JsValue jsTarget) throw new ArgumentException("target must be a JsValue.");

        if (!jsTarget.IsObject()) throw new ArgumentException("Value must be a JavaScript object.");

        var obj = jsTarget.AsObject();
        var jsValue = JsValue.FromObject(engine, value);

        // Sets a plain data property, overwriting an existing one with the same key.
        obj.FastSetDataProperty(key, jsValue);
        return obj;
    }


    /// <summary>
    ///     добавляет JS функцию объекту.
    /// </summary>
    /// <param name="target">целевой объект</param>
    /// <param name="funcName">имя создаваемой функции</param>
    /// <param name="function">паттерн функции - лямбда с правильной сигнатурой</param>
    /// <returns>модифицированный объект</returns>
    public static JsValue AddFunction(object target, string funcName, Delegate function) {
        return AddFunction(target, funcName, function, new Engine());
    }

    /// <summary>
    ///     добавляет JS функцию объекту.
    /// </summary>
    /// <param name="target">целевой объект</param>
    /// <param name="funcName">имя создаваемой функции</param>
    /// <param name="function">паттерн функции - лямбда с правильной сигнатурой</param>
    /// <param name="engine">
    ///     специально выделенный JS движок для работы. Хотя здесь проблем быть не должно.
    ///     Предназначен для ситуаций, когда Engine уже существует.
    /// </param>
    /// <returns>модифицированный объект</returns>
    public static JsValue AddFunction(object target, string funcName, Delegate function, Engine engine) {
        if (target is not JsValue jsTarget) throw new ArgumentException("target must be a JsValue.");

        if (!jsTarget.IsObject())
            throw new ArgumentException("Value must be a JavaScript object.");

        var obj = jsTarget.AsObject();
        var jsValue = JsValue.FromObject(engine, function);

        // Writable and configurable but not enumerable, so the function stays out of key
        // enumeration and JSON.stringify output, and a later call with the same name can redefine
        // it.
        obj.DefineOwnProperty(funcName,
            new PropertyDescriptor(jsValue, true, false, true));
        return obj;
    }

    /// <summary>
    /// Built once at type initialisation with its own engine and shared by every caller, so a
    /// change made to it is seen by all users.
    /// </summary>
    public static JsValue JsEmptyObject = JsValueFromObject(new Dictionary<string, object?>());
}
