namespace BririRia.common.interface1
{
    /// <summary>
    /// A window that the till closes when the employee logs out or the account is cleared.
    /// </summary>
    public interface IClosableWindow
    {
        void DoClose();
    }
}
