namespace BririRia.common.interface1
{
    /// <summary>
    /// What an order page tells the window that hosts it.
    /// </summary>
    public interface IOrderPageOutInterface<T>
    {
        void ZfSuccess(bool reuse);

        void ReloadEntity();

        void RemoveCurrentAndReload();

        void EntityUpdated(T entity);

        void IsOnModify(bool modifying);

        bool IsPrint();
    }
}
