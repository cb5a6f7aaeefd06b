/*
 * Base class for view models that raise PropertyChanged. The lambda overload reads the member name
 * from the expression, which must be a plain member access or the cast throws.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

//
// 変更通知の基底クラス（def_class.cs の冒頭の説明を参照）
//
public class VMBASE : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    // OnPropertyChanged(() => m_xxx) は "m_xxx" を通知します
    protected void OnPropertyChanged<T>(Expression<Func<T>> e)
    {
        OnPropertyChanged(((MemberExpression)e.Body).Member.Name);
    }

    protected void OnPropertyChanged(string name)
    {
        // Copying to a local means a handler removed between the check and the call cannot cause a
        // null call.
        PropertyChangedEventHandler h = PropertyChanged;
        if (h != null) h(this, new PropertyChangedEventArgs(name));
    }
}
