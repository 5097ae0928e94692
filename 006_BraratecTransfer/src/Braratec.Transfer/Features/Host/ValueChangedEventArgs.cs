using System;

namespace Braratec.Transfer;

/// <summary>
/// 属性变化事件参数
/// </summary>
/// <typeparam name="T">属性类型</typeparam>
public class ValueChangedEventArgs<T> : EventArgs
{
    public T OldValue { get; }
    public T NewValue { get; }
    /// <summary>
    /// 初始化 属性变化事件参数
    /// </summary>
    /// <param name="oldValue"></param>
    /// <param name="newValue"></param>
    public ValueChangedEventArgs(T oldValue, T newValue)
    {
        OldValue = oldValue;
        NewValue = newValue;
    }
}
