/*
 * Links a special fee to a client and a matter by id, with accessors that turn those ids into
 * objects through the application's shared collections. Getters look the id up on every read, so
 * they return null when no match is loaded. Setters store the object's Id, or 0 when given null,
 * so 0 marks no link.
 */
namespace Leap.Timesheet.ObjectModel
{
    public class ClientSpecialFee : ItemBase, IPrimaryKey
    {
        #region Properties

        public int Id { get; set; }

        public int ExternalId { get; set; }

        public int ClientId { get; set; }

        public int MatterId { get; set; }

        public int SpecialFeeId { get; set; }
        #endregion

        #region cross object accessors

        public Client Client
        {
            get
            {
                // Clients.GetById returns null until that collection has loaded, even for a valid
                // ClientId.
                return Application.Instance.Clients.GetById(ClientId);
            }
            set
            {
                if (value != null)
                    ClientId = value.Id;
                else
                    ClientId = 0;
            }
        }

        public Matter Matter
        {
            get
            {
                return Application.Instance.Matters.GetById(MatterId);
            }
            set
            {
                if (value != null)
                    MatterId = value.Id;
                else
                    MatterId = 0;
            }
        }

        public SpecialFee SpecialFee
        {
            get
            {
                return Application.Instance.SpecialFees.GetById(SpecialFeeId);
            }
            set
            {
                if (value != null)
                    SpecialFeeId = value.Id;
                else
                    SpecialFeeId = 0;
            }
        }

        #endregion
    }
}
