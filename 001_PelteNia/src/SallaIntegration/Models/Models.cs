/*
 * Defines the data shapes for Salla OAuth tokens, orders and invoices, with their customers,
 * amounts and items, plus fields the import fills in on those same objects. GenmnrBills and
 * AddTotalBill read an OrdersData and write bill, store, account and material values back onto it
 * before the rows are inserted. MnrApiPayMethod and MnrBillStatus hold rows read from the
 * database. SKU and SKUS carry the quantity batches SendProductsQty_Price sends.
 */
using ClassLibrary.GlobalModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SallaIntegration.Models
{
    public class SallaOAuth2
    {

        public Guid id { get; set; }

        public string scope { get; set; }
        public string oauth2type { get; set; }

        public string access_token { get; set; }

        public string refresh_token { get; set; }

    }

    /// <summary>
    /// The initializer ensures OAuth2Responseobj is never null on a new instance, so
    /// GetOAuth2Response can set tokens on it straight away.
    /// </summary>
    public class OAuth2TokenData
    {
        public OAuth2Response OAuth2Responseobj { get; set; }
            = new OAuth2Response();

    }

    /// <summary>
    /// Only access_token and refresh_token are read or written by the token methods, which keep
    /// them in the TokenAPI and RefreshToken columns.
    /// </summary>
    public class OAuth2Response
    {
        public string token_type { get; set; }
        public int expires_in { get; set; }

        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public string error { get; set; }
        public string error_description { get; set; }
        public string hint { get; set; }
    }


    public class OrderResponse
    {
        public List<OrdersData> data { get; set; }
        public Pagination pagination { get; set; }
    }
    /// <summary>
    /// Wraps a page of orders with the success flag.
    /// </summary>
    public class SallaOrderResponse
    {
        public bool success { get; set; }
        public OrderResponse data { get; set; }
    }

    /// <summary>
    /// A Salla order or invoice. BillID, IsPosted, PayType, AccAccountID, StoreID, TotalExtra,
    /// Number and Notes are filled during import, as are the nested customer's IDs and account
    /// name.
    /// </summary>
    public class OrdersData
    {
        /// <summary>
        /// The Salla uuid when present, otherwise a new Guid; written as mnrBill.ID and copied to
        /// each item's MnrBillID.
        /// </summary>
        public Guid? BillID { get; set; } = Guid.Empty;
        /// <summary>
        /// IsPosted and PayType are both set to 0 for every imported bill.
        /// </summary>
        public int? IsPosted { get; set; } = 0;
        public int? PayType { get; set; } = 0;
        /// <summary>
        /// The payment method's mapped account, or the bill type's DefAccID when no slug matches;
        /// written as the bill's AccAccountID and the log row's AccID.
        /// </summary>
        public Guid? AccAccountID { get; set; } = Guid.Empty;
        public int BillCounter { get; set; } = 0;
        /// <summary>
        /// Taken from ImportRec.DefaultStore; AddLogFile casts it to Guid, so it must not be null
        /// by then.
        /// </summary>
        public Guid? StoreID { get; set; } = Guid.Empty;
        /// <summary>
        /// Shipping cost plus cash-on-delivery amount. A positive value adds an extras row and
        /// spreads a share into each taxed item's tax.
        /// </summary>
        public double? TotalExtra { get; set; } = 0;   
        /// <summary>
        /// The bill number fetched per bill type; stored as the bill's Number and the log row's
        /// RecNum.
        /// </summary>
        public double? Number { get; set; } = 0;
        /// <summary>
        /// The import's note for the bill. AddTotalBill replaces it with the shipping note after
        /// the header is written whenever TotalExtra is positive.
        /// </summary>
        public string? Notes { get; set; }
       

        public int? Update_date_Miliseconds { get; set; } = 0;

        /// <summary>
        /// Compared with the English and Arabic tax-invoice and credit-note texts to tell sales
        /// from returns when FlagInvoice is 1.
        /// </summary>
        public string? Type { get; set; }
        public string? invoice_number { get; set; }
        public string? invoice_link { get; set; }
        public int? id { get; set; }
        /// <summary>
        /// The duplicate key when FlagInvoice is 1, and reused as BillID.
        /// </summary>
        public Guid? uuid { get; set; }
        public string? export_code { get; set; }
        public string? shipping_company { get; set; }
        public int? shipping_company_id { get; set; }
        public Payment? payment { get; set; }
        public string? item_type { get; set; }
        public DateModified? date { get; set; }
        /// <summary>
        /// Currency code passed to GetCurrency to pick the bill's currency row.
        /// </summary>
        public string? currency { get; set; }
        public double? exchange_rate { get; set; } = 0;
        public double? points { get; set; }
        public Metadata? metadata { get; set; }
        public Tags[]? tags { get; set; }
        public double? rating { get; set; }
        public long? number_of_ratings { get; set; }
        public string? promotion { get; set; }
        /// <summary>
        /// Stored in mnrBill.Str6 and used as the duplicate key when FlagInvoice is 0; also shown
        /// in the bill notes.
        /// </summary>
        public int? reference_id { get; set; }
        public string? note { get; set; }
        public string? source { get; set; }

       /// <summary>
       /// Matched exactly, with case, against MnrApiPayMethod.Slug.
       /// </summary>
       public string? payment_method { get; set; } 
        public string? source_details { get; set; }
        public string? cancel_reason { get; set; }
        public long? platform_client { get; set; }
        public UrlForCustomer? url_for_customer { get; set; }
        public Channel? channel { get; set; }
        public CustomersData? customer { get; set; }
        public Branch? branch { get; set; }
        /// <summary>
        /// For orders, a slug containing cancel or restor selects the return branch.
        /// </summary>
        public Status? Status { get; set; }
        public OrdersTotal? amounts { get; set; }
        /// <summary>
        /// Each item becomes one mnrBillItem line, and the item count appears in the log note.
        /// </summary>
        public  List<OrdersItems>? items { get; set; }
        public DeliveryDate? delivery_date { get; set; }
        /// <summary>
        /// When null, the bill notes leave out the shipping company and shipment reference.
        /// </summary>
        public Shipping? shipping { get; set; }
        public string? notes { get; set; }
    }

    

    /// <summary>
    /// CustID, AccID and AccName are filled locally during import; the other properties come from
    /// the payload.
    /// </summary>
    public class CustomersData
    {
        /// <summary>
        /// Set from a match on first and last name; Guid.Empty means no local customer was found.
        /// </summary>
        public Guid? CustID { get; set; } = Guid.Empty;
        /// <summary>
        /// The customer's account ID, or Guid.Empty when the customer is unknown; written as the
        /// bill's AccCustID.
        /// </summary>
        public Guid? AccID { get; set; } = Guid.Empty;
        /// <summary>
        /// The account's name or, for unknown customers, a text joining id, names, mobile code,
        /// mobile and email with " # ".
        /// </summary>
        public string? AccName { get; set; }

        public Guid? GroupID { get; set; } = Guid.Empty;

        /// <summary>
        /// Stored in mnrCust.Barcode and as RecNum in the customer log row.
        /// </summary>
        public int? id { get; set; }
        /// <summary>
        /// Used in the name match and as both Name and LatinName of a created customer; last_name
        /// becomes its Suffix.
        /// </summary>
        public string? first_name { get; set; }
        public string? last_name { get; set; }
        public string? email { get; set; }
        public string? mobile { get; set; }
        /// <summary>
        /// Prefixed to mobile with no separator when a customer is created.
        /// </summary>
        public string? mobile_code { get; set; }
        public List<string> phone_numbers { get; set; }
        public string? city { get; set; }
        public string? country { get; set; }
        public string? country_code { get; set; }
        public string? birthday { get; set; }
        public string? gender { get; set; }
        public string? avatar { get; set; }
        public int? gender_pronoun { get; set; }
        public int? country_id { get; set; }
        public int? city_id { get; set; }
        /// <summary>
        /// Written as the Street of a created customer.
        /// </summary>
        public string? location { get; set; }
        public object location_lat { get; set; }
        public object location_lon { get; set; }
        public string? location_description { get; set; }
        public string? national_id { get; set; }
        public string? updated_at { get; set; }
    }

    public class OrderResponseGetDetails
    {
        public bool success { get; set; }
        public OrdersData data { get; set; }

        }

    public class Pagination
    {
        public int? total { get; set; }
        public int? count { get; set; }
        public int? perPage { get; set; }
        public int? currentPage { get; set; }
        public int? totalPages { get; set; }
        public Links? links { get; set; }
    }

    public class Links
    {
        public string? next { get; set; }
    }

    public class Payment
    {
        public Status status { get; set; }
        public Method method { get; set; }
        public int? transaction_number { get; set; }

    }
     

    public class Metadata
    {
    }

    public class Tags
    {
        public string? name { get; set; }
        public string? color { get; set; }
    }

     
    public class UrlForCustomer
    {
        public string? admin { get; set; }
        public string? customer { get; set; }

    }
     

    

    /// <summary>
    /// Shared by order, payment and pickup status; the import reads only the order status slug.
    /// </summary>
    public class Status
    {
        public int? id { get; set; }
        public string? name { get; set; }
        public string? slug { get; set; }
    }

    /// <summary>
    /// shipping_cost and cash_on_delivery add up to the bill's extras, and sub_total is the item
    /// total and the denominator of the tax share. tax becomes the header VAT, total fills Total
    /// and TotalPaid, and only the first entry of discounts is used.
    /// </summary>
    public class OrdersTotal
    {
        public OrdersAmount? sub_total { get; set; }
        public List<OrdersDiscounts>? discounts { get; set; }
        public OrdersRewardPoints ?reward_points { get; set; }
        public OrdersAmount? shipping_cost { get; set; }
        public OrdersAmount? fee { get; set; }
        public OrdersAmount? cod_cost { get; set; }
        public OrdersAmount? duties { get; set; }
        public OrdersTax ?tax { get; set; }
        public OrdersTip ?tip { get; set; }
        public OrdersAmount? total { get; set; }
        public OrdersAmount? cash_on_delivery { get; set; }
        public OrdersMoneyCollection ?money_collection { get; set; }
        public OrdersProductRangeTotal[]? product_range_total { get; set; }
        public OrdersFees[]? fees { get; set; }
        public OrdersFees[]? fees_discounts { get; set; }
        public OrdersFees[]? fees_taxes { get; set; }

        /// <summary>
        /// The import computes extras on OrdersData.TotalExtra, not on this property.
        /// </summary>
        public OrdersAmount ?TotalExtra { get; set; }
    }

    /// <summary>
    /// MnrBillID, BillItemID, StoreID and MnrMaterial are set by AddTotalBill before the line is
    /// inserted; the other properties come from the payload.
    /// </summary>
    public class OrdersItems
    {

        public Guid? MnrBillID { get; set; }
        public Guid? BillItemID { get; set; }
        public Guid? StoreID { get; set; }
        /// <summary>
        /// Null until AddTotalBill attaches the matched material, carrying the quantity converted
        /// into all five units.
        /// </summary>
        public MnrMaterial ? MnrMaterial { get; set; }=null ;

        public int? id { get; set; }
        public Guid? uuid { get; set; }
        /// <summary>
        /// One of name, SKU, product.mpn or product.gtin is the value matched to a local material,
        /// as chosen by SallaMatRefrence.
        /// </summary>
        public string? name { get; set; }
        public string? original_name { get; set; }
        /// <summary>
        /// Treated as a count in the material's DefUnit for the unit conversion; the tax
        /// recalculation reads its Value.
        /// </summary>
        public double? quantity { get; set; }
        public double? technical_quantity { get; set; }
        public OrdersAmounts? amounts { get; set; }
        public string? weight_type { get; set; }
        public int? no_sallabuy { get; set; }
        public int? source_id { get; set; }
        public string? SKU { get; set; }
        public Metadata? metadata { get; set; }
        public Product? product { get; set; }
        public string? notes { get; set; }
    }



    public class DeliveryDate
    {
        public string? date { get; set; }
        public string? time { get; set; }

    }

    public class Shipping
    {
        public int? id { get; set; }
        public Guid? uuid { get; set; }
        public int? needDelivery { get; set; }
        public int? company_id { get; set; }
        public string? company { get; set; }
        public string? shipment_reference { get; set; }
        public string? tracking_number { get; set; }
        public DateTime? shipped_at { get; set; }
        public Integration? integration { get; set; }
        public Pickup? pickup { get; set; }
        public Address? pickup_address { get; set; }
        public Address? ship_to { get; set; }
        public string? tracking_link { get; set; }
        public string? policy_number { get; set; }
        public string? policy_link { get; set; }
        public string? shipping_method_id { get; set; }
        public string? response_shipping_type { get; set; }
    }

    public class Address
    {
        public string? name { get; set; }
        public string? street_address { get; set; }
        public string? address_2 { get; set; }
        public string? city { get; set; }
        public string? region { get; set; }
        public string? region_code { get; set; }
        public string? country { get; set; }
        public string? country_code { get; set; }
        public object? block { get; set; }
        public string ? formatted_address { get; set; }
        public string ? zip { get; set; }
    }

    public class Integration
    {
        public string? sku { get; set; }
        public string? reference { get; set; }
    }

    public class Pickup
    {
        public object? mobile { get; set; }
        public int? OtpCode { get; set; }
        public object? location { get; set; }
        public Status? status { get; set; }
        public Address? address { get; set; }
        public object? receiver_name { get; set; }
        public object? delivery_code { get; set; }
        public object? delivery_mobile { get; set; }
    }

    /// <summary>
    /// amount is a non-nullable double, so it reads 0 when never set.
    /// </summary>
    public class OrdersAmount
    {
        public Currencies? currencies { get; set; }
        public object? points { get; set; }
        public double amount { get; set; }
        public string? currency { get; set; }
    }

    public class OrdersDiscounts
    {
        public Data? data { get; set; }
        public Time? time { get; set; }
        /// <summary>
        /// Nullable; AddBill casts the first discount to decimal, which throws when it is null.
        /// </summary>
        public double? discount { get; set; }
    }

    /// <summary>
    /// Per-item amounts: price_without_tax becomes the line Price, total_discount the Disc, and tax
    /// the VAT and VATRatio.
    /// </summary>
    public class OrdersAmounts
    {
        public OrdersPriceWithoutTax? price_without_tax { get; set; }
        public OrdersTax? tax { get; set; }
        public OrdersTotalDiscount? total_discount { get; set; }
        public OrdersAmount? total { get; set; }
    }

    public class Branch
    {
        public int? id { get; set; }
        public string? name { get; set; }
    }

    public class OrdersPriceWithoutTax
    {
        public OrdersCurrencies? currencies { get; set; }
        /// <summary>
        /// Unit price without tax; multiplied by quantity for the taxed base and divided by the
        /// subtotal for the extras share.
        /// </summary>
        public double amount { get; set; }
        public string? currency { get; set; }
    }

    public class OrdersCurrencies
    {
        public OrdersSAR? SAR { get; set; }
    }

    public class Channel
    {
        public Guid? uuid { get; set; }
        public string? name { get; set; }
    }

    public class OrdersTax
    {
        public Guid? uuid { get; set; }
        public object? refund_uuid { get; set; }
        public string? name { get; set; }
        /// <summary>
        /// A percentage that AddTotalBill divides by 100 when recomputing tax; only values above 0
        /// trigger the recalculation.
        /// </summary>
        public double percent { get; set; }
        /// <summary>
        /// amount.amount is overwritten with the recomputed tax for taxed items before the line is
        /// inserted.
        /// </summary>
        public OrdersAmount? amount { get; set; }
    }

    public class OrdersTotalDiscount
    {
        public Currencies? currencies { get; set; }
        public object? points { get; set; }
        public double amount { get; set; }
        public string? currency { get; set; }
    }

    public class Method
    {
        public string? img { get; set; }
        public long? id { get; set; }
        public bool? is_accountable { get; set; }
        public Contract? contract { get; set; }
        public string? name { get; set; }
        public string? type { get; set; }
        public object? sallapay_driver { get; set; }
        public bool? direct_bank_transfer { get; set; }
        public bool? direct_bank_transfer_download_invoice { get; set; }
        public bool? TabyToken { get; set; }
        public bool? national_id { get; set; }
        public object? input_type { get; set; }
        public bool? tax { get; set; }
    }

    public class OrdersFees
    {
        public string? fee { get; set; }
        public OrdersAmount? amount { get; set; }
        public string? MnrBillID { get; set; }
        public Guid? FeeGetID { get; set; }

    }

    public class OrdersRewardPoints
    {
        public Currencies? currencies { get; set; }
        public double amount { get; set; }
        public object? points { get; set; }
        public string? currency { get; set; }
    }

    public class OrdersTip
    {
        public Guid? uuid { get; set; }
        public object? refund_uuid { get; set; }
        public string? name { get; set; }
        public long? percent { get; set; }
        public OrdersAmount? amount { get; set; }
    }

    public class OrdersProductRangeTotal
    {
        public OrdersProductRange? product_range { get; set; }
        public OrdersAmounts? amounts { get; set; }
    }

    /// <summary>
    /// gtin and mpn are the matching keys when SallaMatRefrence is gtin or mpn.
    /// </summary>
    public class Product
    {
        public Guid? uuid { get; set; }
        public int? id { get; set; }
        public string ? gtin { get; set; }
        public string? mpn { get; set; }
    }

    public class Contract
    {
        public string? bank { get; set; }
        public string? number { get; set; }
        public string? promotion { get; set; }
    }


     

    public class Currencies
    {
    }

    public class Data
    {
        public object? img { get; set; }
        public object? type { get; set; }
        public object? value { get; set; }
        public object? coupon { get; set; }
        public object? rule_id { get; set; }
        public object? campaign { get; set; }
    }

    public class OrdersMoneyCollection
    {
        public bool? is_collected { get; set; }
        public string? event_time { get; set; }
        public OrdersCollected? collected { get; set; }
    }

    public class OrdersProductRange
    {
        public int? to { get; set; }
        public int? from { get; set; }
    }

    

    public class OrdersSAR
    {
        public double amount { get; set; }
        public string symbol { get; set; }
    }

    public class Time
    {
        public string ? date { get; set; }
        public long? timezone_type { get; set; }
        public string ? timezone { get; set; }
    }

    public class DateModified
    {
        /// <summary>
        /// Converted by DateToStr into the bill's Date column.
        /// </summary>
        public string ? date { get; set; }
        public int timezone_type { get; set; }

        public string ? timezone { get; set; }
    }

    public class OrdersCollected
    {
        public bool? status { get; set; }
    }

    public class OrdersFee
    {
        public string? name { get; set; }
        public Amount? amount { get; set; }
    }

    public class Amount
    {
        public Currencies? currencies { get; set; }
        public double amount { get; set; }
        public string ? currency { get; set; }
    }

    public class Root
    {
        public OrdersData[] data { get; set; }
        public Pagination ? pagination { get; set; }
    }


    /// <summary>
    /// A row of MnrApiPayMethod: Slug is matched to an order's payment_method, and AccID becomes
    /// that bill's AccAccountID. The defaults keep both IDs at Guid.Empty and Slug empty until a
    /// row is read.
    /// </summary>
    public class MnrApiPayMethod
    {
        public Guid ID { get; set; } = Guid.Empty;
        public int Number { get; set; } = 0;
        public Guid AccID { get; set; } =  Guid.Empty;
        public string Slug { get; set; } = "";


    }

    /// <summary>
    /// A row of mnrBillStatus as loaded by GetBillStatusList, ordered by Number.
    /// </summary>
    public class MnrBillStatus
    {
        public Guid ID { get; set; } = Guid.Empty;
        public int Number { get; set; } = 0;
        public string Slug { get; set; } = "";
    }


    public class ProductsQtyAPiModel
    {
        public Guid ID { get; set; }
        public Guid MatID { get; set; }

        public double Qty2Decimal { get; set; }

        public double Qty3Decimal { get; set; }
        public double Qty4Decimal { get; set; }
        public double Qty5Decimal { get; set; }
        public double Qty1Decimal { get; set; }
        public int Qty1Decim { get; set; } = 0;
        public int Qty2Decim { get; set; } = 0;
        public int Qty3Decim { get; set; } = 0;
        public int Qty4Decim { get; set; } = 0;
        public int Qty5Decim { get; set; } = 0;
        public double Unit2Fact { get; set; } = 0;
        public double Unit3Fact { get; set; } = 0;
        public double Unit4Fact { get; set; } = 0;
        public double Unit5Fact { get; set; } = 0;
        public int IsDefUnit1 { get; set; } = 0;
        public int IsDefUnit2 { get; set; } = 0;
        public int IsDefUnit3 { get; set; } = 0;
        public int IsDefUnit4 { get; set; } = 0;
        public int IsDefUnit5 { get; set; } = 0;

        public List<SKU> skus { get; set; } = new List<SKU>();
    }


    public class SKU
    {
        /// <summary>
        /// sku comes from the procedure's MatCode column and quantity from MatQty.
        /// </summary>
        public string sku { get; set; }
        public double quantity { get; set; }
    }

    public class SKUS
    {
        /// <summary>
        /// One batch for UpdateProductsQty. SendProductsQty_Price sends it once it holds 50 entries
        /// and clears it for reuse, and the initializer keeps the list non-null.
        /// </summary>
        public List<SKU> skus { get; set; } = new List<SKU>();
    }

    /// <summary>
    /// One subscription of the app in the store; only its end date is read.
    /// </summary>
    public class SallaSubscription
    {
        public string End_Date { get; set; }
    }


}
