namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// This interface is used to formally specify to the worksheet that certain objects house a payment method
    /// </summary>
    public interface IPaymentMethod
    {
        /// <summary>
        /// The payment method held by the object.
        /// </summary>
        PaymentMethod PaymentMethod { get; set; }
    }
}
