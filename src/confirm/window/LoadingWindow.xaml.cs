/*
 * Keeps at most one loading window tracked in the static Current field. Constructing a new one
 * closes the previous one, Close clears the field, Show(owner) attaches the window to a parent,
 * and Hide detaches it.
 */
using MyLoadingLib;
using System.Windows;
using System.Windows.Controls;

namespace BririRia.confirm.window
{
    /// <summary>
    /// 等待窗口
    /// </summary>
    public partial class LoadingWindow
    {
        /// <summary>
        /// 获取当前激活的等待窗口
        /// </summary>
        public static LoadingWindow Current;
        public LoadingWindow()
        {
            //先关闭之前的等待窗口
            if (Current != null)
                Current.Close();   
            InitializeComponent();
            Current = this;//设置当前窗口
        }

        /// <summary>
        /// 隐藏窗口并取消窗口所有者
        /// </summary>
        public new void Hide()
        {
            base.Hide();
            Owner = null;
        }

        /// <summary>
        /// 关闭窗口and清理窗口
        /// </summary>
        public new void Close()
        {
            // These methods hide Window's rather than override them, so closing through a plain
            // Window reference leaves Current set.
            Current = null;//清理窗口
            base.Close();
        }

        /// <summary>
        /// 带参数所有者显示等待窗口
        /// </summary>
        /// <param name="owner">拥有此等待窗口的窗口</param>
        public void Show(Window owner)
        {
            // Owner is assigned before showing, so the window appears already attached to its
            // parent.
            this.Owner = owner;
            base.Show();
        }
    }
}
