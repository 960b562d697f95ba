/*
 * Row model for one Sz order, adding a change-notifying Index and display strings for the amount
 * and pay mode to OrderBaseModel.
 */
using BririRia.common.byenum;
using BririRia.common.model;
using BririRia.common.utils;
using System;

namespace BririRia.sz.model
{
    public class SzOrder : OrderBaseModel
    {
        private long? _index;

        public long? Index
        {
            get { return _index; }
            // Raises OnPropertyChanged, so bindings update when a row number is assigned.
            set { _index = value; OnPropertyChanged(nameof(Index)); }
        }
        // 主键
        public string Id { get; set; }
        // 收支单号
        public string SzCode { get; set; }
        // 现金金额
        public decimal? PayMoney { get; set; }
        // 付款方式
        public string PayModes { get; set; }
        // 状态
        public byte? State { get; set; }
        // 类别名称
        public string SzTypeName { get; set; }
        // 员工
        public string EmployeeName { get; set; }
        // 员工
        public string EmployeeCode { get; set; }
        // 员工
        public string EmployeeMobilePhone { get; set; }

        /// <summary>
        /// Shows the absolute value of PayMoney, using 0 when it is null, with 2 decimals. A
        /// PayMoney of -12.5 is shown from 12.5, so the sign is dropped.
        /// </summary>
        public string PayMoneyAsString => MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(PayMoney.GetValueOrDefault()), 2);

        public string ZFFS
        {
            get
            {
                // Looks up the pay mode by the PayModes code and returns its Name.
                return PayModeEnum.FromCode(this.PayModes).Name;
            }
        }
    }
}
