/*
 * Builds the payload sent for a new 进货单, then copies what was sent into the Supply the server
 * returns. FromLines turns the edited lines and the payment model into one PostSupplyProduct per
 * line, the summed total, and one or two payments. FillSupply takes that same PostSupply and the
 * same lines to fill the Supply's products, payment summary and totals. The i-th posted product is
 * paired with the i-th line, so the lines must not be reordered, added to or removed between the
 * two calls. PostSupplyProduct is the per-line part of the payload.
 */
using BririRia.common.byenum;
using BririRia.pay.model;
using System;
using System.Collections.Generic;

namespace BririRia.supply.model
{
    public class PostSupply
    {
        public PostSupply()
        {
        }

        public byte? Bd
        {
            get;
            set;
        }

        public string Id
        {
            get;
            set;
        }

        public string SupplierId
        {
            get;
            set;
        }

        public string DocumentType
        {
            get;
            set;
        }

        public string CarNo
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public DateTime? CreatedTime
        {
            get;
            set;
        }

        public decimal? TotalMoney
        {
            get;
            set;
        }

        public decimal? RealMoney
        {
            get;
            set;
        }

        public decimal? MlMoney
        {
            get;
            set;
        }

        public long? St
        {
            get;
            set;
        }

        public long? Et
        {
            get;
            set;
        }

        public List<PostSupply> SupplyList { get; set; }

        public List<PostPay> PayList { get; set; }

        public List<PostSupplyProduct> ProductList
        {
            get;
            set;
        }

        /// <summary>
        /// 进货单 from the entry lines. A line by package sends its count and weight; any other
        /// line sends the figure typed in its count box as the weight. The amount paid now goes
        /// in payMode and the rest of the total on credit (SZ).
        /// </summary>
        public static PostSupply FromLines(IEnumerable<ModifiableSupplyProduct> lines, ModifyPayModel pay, string payMode)
        {
            var postSupply = new PostSupply
            {
                DocumentType = DocumentTypeEnum.JH.Code,
                ProductList = new List<PostSupplyProduct>(),
                PayList = new List<PostPay>()
            };
            // Each line's TotalMoney is already rounded per line, so the document total is the sum
            // of rounded figures; there is no discount, so MlMoney is 0 and RealMoney equals the
            // total.
            decimal totalMoney = 0;
            foreach (var line in lines)
            {
                var postSupplyProduct = new PostSupplyProduct
                {
                    ProductId = line.SupplyProduct.ProductId,
                    SupplyPrice = line.ProductPrice,
                    SupplyMode = line.SupplyProduct.SupplyMode
                };
                if (line.SupplyProduct.IsSupplyByPackage.GetValueOrDefault())
                {
                    postSupplyProduct.ProductCount = line.ProductCount;
                    postSupplyProduct.SupplyWeight = line.ProductWeight;
                }
                else
                {
                    postSupplyProduct.SupplyWeight = line.ProductCount;
                }
                postSupply.ProductList.Add(postSupplyProduct);
                totalMoney += line.TotalMoney;
            }
            postSupply.TotalMoney = totalMoney;
            postSupply.MlMoney = 0;
            postSupply.RealMoney = totalMoney;

            // e.g. total 150 with Fkje 100 gives 100 in payMode and 50 on SZ; Fkje 0 gives only
            // 150 on SZ; a total of 0 with Fkje 0 still adds one payment of 0 in payMode, so
            // PayList is never empty.
            var credit = totalMoney - pay.Fkje;
            if (pay.Fkje != 0 || credit == 0)
            {
                postSupply.PayList.Add(new PostPay { PayMode = payMode, Money = pay.Fkje });
            }
            if (credit != 0)
            {
                postSupply.PayList.Add(new PostPay { PayMode = PayModeEnum.SZ.Code, Money = credit });
            }
            return postSupply;
        }

        /// <summary>
        /// Puts the posted values and the lines (in the order they were posted) into the document
        /// the server returned, so it can be shown and printed: count is the pieces of the lines by
        /// package, weight the weight of every line.
        /// </summary>
        public void FillSupply(Supply supply, IList<ModifiableSupplyProduct> lines)
        {
            supply.DocumentType = DocumentType;
            supply.CarNo = CarNo;
            supply.Description = Description;
            supply.TotalMoney = TotalMoney;
            supply.RealMoney = RealMoney;
            supply.MlMoney = MlMoney;
            // The posted pay list is not copied; only the comma-joined modes are kept, in the
            // order FromLines added them, and the paid amount sums every payment except SZ.
            supply.PayList = null;
            supply.PayModes = string.Join(",", PayList.ConvertAll(p => p.PayMode));
            supply.ActualPaidMoney = 0;
            foreach (var postPay in PayList)
            {
                if (postPay.PayMode != PayModeEnum.SZ.Code)
                {
                    supply.ActualPaidMoney += postPay.Money;
                }
            }
            supply.TotalCount = 0;
            supply.TotalWeight = 0;
            supply.ProductList = new List<SupplyProduct>(lines.Count);
            // Loops over lines.Count and reads ProductList at the same index, so both lists must
            // have the same length and order.
            for (var i = 0; i < lines.Count; i++)
            {
                var postSupplyProduct = ProductList[i];
                supply.ProductList.Add(new SupplyProduct
                {
                    ProductId = postSupplyProduct.ProductId,
                    ProductName = lines[i].SupplyProduct.ProductName,
                    ProductCount = postSupplyProduct.ProductCount,
                    SupplyWeight = postSupplyProduct.SupplyWeight,
                    SupplyPrice = postSupplyProduct.SupplyPrice,
                    SupplyMoney = lines[i].TotalMoney,
                    RealMoney = lines[i].TotalMoney,
                    SupplyMode = postSupplyProduct.SupplyMode
                });
                // Lines by weight carry a null ProductCount, which counts as 0 here, so TotalCount
                // adds pieces from lines by package only.
                supply.TotalCount += postSupplyProduct.ProductCount.GetValueOrDefault();
                supply.TotalWeight += postSupplyProduct.SupplyWeight.GetValueOrDefault();
            }
        }
    }

    /// <summary>
    /// Per-line part of the payload; ProductCount stays null for a line that is not by package.
    /// </summary>
    public class PostSupplyProduct
    {
        public PostSupplyProduct()
        {
        }

        public string ProductId
        {
            get;
            set;
        }

        public decimal? ProductCount
        {
            get;
            set;
        }

        public decimal? SupplyPrice
        {
            get;
            set;
        }

        public decimal? SupplyWeight
        {
            get;
            set;
        }

        public int? SupplyMode
        {
            get;
            set;
        }
    }
}
