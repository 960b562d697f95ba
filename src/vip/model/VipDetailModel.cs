/*
 * Adds detail-screen view state on top of Vip. TkButtonVisibility starts collapsed. The ReadOnly
 * setter drives EditButtonText and TextBoxBg together, so switching edit mode updates the button
 * text and the field background in one assignment.
 */
using System.Windows;
using System.Windows.Media;
using BririRia.common.model;
using BririRia.common;
using System.Data.SQLite;

namespace BririRia.vip.model
{
    /// <summary>
    /// 会员详情Model
    /// </summary>
    public class VipDetailModel : Vip
    {
        #region 基础属性

        /// <summary>
        /// Collapsed until something sets it.
        /// </summary>
        private Visibility _tkButtonVisibility = Visibility.Collapsed;
        /// <summary>
        /// 退款可视性
        /// </summary>
        public Visibility TkButtonVisibility
        {
            get { return _tkButtonVisibility; }
            set 
            {
                _tkButtonVisibility = value;
                OnPropertyChanged("TkButtonVisibility");
            }
        }

        /// <summary>
        /// The defaults below ("编辑" and a transparent brush) already match this initial true,
        /// because the setter does not run for field initializers.
        /// </summary>
        private bool _readOnly = true;
        /// <summary>
        /// 是否设置为只读
        /// </summary>
        public bool ReadOnly
        {
            get { return _readOnly; }
            set 
            { 
                _readOnly = value;

                // Entering edit mode shows 取消 on the button and gives text boxes a Gainsboro
                // background. Leaving it restores 编辑 and a transparent background.
                if (!value)
                {
                    EditButtonText = "取消";
                    TextBoxBg = Brushes.Gainsboro;
                }
                else
                {
                    EditButtonText = "编辑";
                    TextBoxBg = Brushes.Transparent;
                }

                // Raised after the dependent properties have already raised their own changes.
                OnPropertyChanged("ReadOnly"); 
            }
        }

        private string _editButtonText = "编辑";
        /// <summary>
        /// 编辑按钮显示的文字
        /// </summary>
        public string EditButtonText
        {
            get { return _editButtonText; }
            set
            {
                _editButtonText = value;

                // Notifies the button text change.
                OnPropertyChanged("EditButtonText");
            }
        }

        private Brush _textBoxBg = Brushes.Transparent;
        /// <summary>
        /// 文本框背景颜色
        /// </summary>
        public Brush TextBoxBg
        {
            get { return _textBoxBg; }
            // Notifies the background change.
            set { _textBoxBg = value; OnPropertyChanged("TextBoxBg"); }
        }

        #endregion
    }
}
