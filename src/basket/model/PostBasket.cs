/*
 * Data shapes for sending a basket document, with its item lines and payments.
 */
using System;
using System.Collections.Generic;
using BririRia.pay.model;

namespace BririRia.basket.model
{
    public class PostBasket
    {
		public String Id { get; set; }
        public String VipId { get; set; }
		public String DocumentType { get; set; }
        public String Description { get; set; }
        public Byte? Bd { get; set; }
        public DateTime? CreatedTime { get; set; }
		public List<PostBasketItem> BasketItemList { get; set; }
		public List<PostPay> PayList { get; set; }
	}

	public class PostBasketItem
    {
		/// <summary>
		/// Public fields rather than properties, unlike PostBasket.
		/// </summary>
		public String ProductId;
		public int? BasketCount;
		public decimal? UnitBasketPrice;
	}
}
