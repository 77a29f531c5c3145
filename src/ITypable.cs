/*
 * Values of type T stored by int id, with set and get delegates attachable per id.
 */
using UnityEngine;

public interface ITypable<T>
{
    void SetValue(int id, T val);
    T GetValue(int id);

    void SetPropertySetDelegate(int id, ChangeValueDelegate<T> del);
    void SetPropertyGetDelegate(int id, ChangeValueDelegate<T> del);
}
