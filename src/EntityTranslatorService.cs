/*
 * Converts records between three shapes: the La synchronisation objects received from or sent to
 * the server, the local business objects held in the Application.Instance collections, and
 * database entity objects. Reference-data translators look up the local record by external id and
 * create one through AddNew when none is found. They then copy fields and either Save or Delete,
 * depending on the incoming deletion flag. The outbound time entry and cost recovery translators
 * build fresh La objects and swap local ids for external ids through collection lookups. The
 * inbound worksheet overloads match entries by UUID, compare sequence numbers to decide whether to
 * apply them, and may add them to the worksheet's list, save them and raise AuditEvent. Links are
 * resolved only against records already in the collections, so referenced records must be
 * translated before the records that point to them.
 */
#region 1 using

using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Text;
using Leap.Timesheet.Common;
using Leap.Timesheet.Client.Core;
using Leap.Timesheet.Client.Data.BusinessObjects;
using Leap.Timesheet.ObjectModel.AuditTrail;
using Leap.Timesheet.Synchronisation.Receiver;
#endregion

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// Static class for translating external entities into Timesheet
    /// application local copies.
    /// </summary>
    public static class EntityTranslatorService
    {
        /// <summary>
        /// Translate a LaStaff to a Timesheet Staff 
        /// </summary>
        /// <param name="staff">The external LaStaff object to translate from</param>
        /// <returns>The translated Staff object which represents the local copy of the external data</returns>
        public static Staff Translate(LaStaff staff)
        {
            // Try to see if we can get it from cache
            Staff result = Application.Instance.StaffMembers.GetByExternalId(staff.Id);

            // Still doesnt exist, then create a new one.
            if (result == null)
            {
                // A record that is not local and is already deleted on the incoming side is never
                // created, and null is returned, so callers must handle null. An existing local
                // record carrying the same flag falls through and is deleted further down, after
                // its fields have been refreshed.
                if (staff.IsDeleted > 0)
                    return null;

                // The object comes from the staff collection's AddNew and stays unsaved until the
                // Save or Delete at the end has run.
                result = Application.Instance.StaffMembers.AddNew();
            }

            result.ExternalId = staff.Id;
            result.BillRate1 = staff.BillingRate1;
            result.BillRate2 = staff.BillingRate2;
            result.BillRate3 = staff.BillingRate3;
            result.BillRate4 = staff.BillingRate4;
            result.BillRate5 = staff.BillingRate5;
            result.BillRate6 = staff.BillingRate6;
            result.DefaultBillRate = staff.DefaultBillingRate;
            result.FirstName = staff.FirstName;
            result.LastName = staff.LastName;
            result.Username = staff.UserName;
            // The password is stored only after passing through Cryptography.Encrypt, never as
            // received.
            result.Password = Cryptography.Encrypt(staff.Password);
            result.Initials = staff.Initials;
            result.MachineName = staff.MachineName;
            result.StaffSecurity = staff.StaffSecurityXmlString;

            // With no Budget attached, the three budget fields are left as they were, so an
            // existing record keeps its previous budget values rather than being cleared.
            if (staff.Budget != null)
            {
                result.BudgetDailyRate = staff.Budget.FeesBilledAveragePerDayExTax;
                result.BudgetDailyBillHours = staff.Budget.TimeChargedAveragePerDay;
                result.BudgetDailyNonBillHours = staff.Budget.TimeNotChargedAveragePerDay;
            }

            // Deletion cascades from the leaves upward. Each client special fee that points at one
            // of this staff member's special fees is deleted first, then that special fee, and
            // finally the staff record. The lookup uses the local result.Id, not the external id,
            // which is why it runs only after result has been resolved.
            if (staff.IsDeleted > 0)
            {
                List<SpecialFee> specialFees = Application.Instance.SpecialFees.GetByStaffId(result.Id);
                foreach (SpecialFee fee in specialFees)
                {
                    List<ClientSpecialFee> clientFees = Application.Instance.ClientSpecialFees.GetBySpecialFeeId(fee.Id);
                    foreach (ClientSpecialFee clientFee in clientFees)
                    {
                        clientFee.Delete();
                    }
                    fee.Delete();
                }
                result.Delete();
            }
            else
            {
                result.Save();
            }

            // The object is returned even after Delete, so a non-null result does not mean the
            // record still exists locally.
            return result;
        }

        /// <summary>
        ///  Translate the LaTask To Timesheet Task
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public static Task Translate(LaTask task)
        {
            // Unlike most translators here, a task flagged as deleted is not skipped when it is
            // missing locally. It is created and saved with IsDeleted set to true rather than
            // being removed.
            Task result = Application.Instance.Tasks.GetByExternalId(task.Id);

            // Can't find it in cache. Then let's
            // create a new one
            if (Task.IsNullOrEmpty(result))
            {
                result = Application.Instance.Tasks.AddNew();
            }

            result.ExternalId = task.Id;
            result.Description = GeneralUtilities.Convert4DString(task.Description);
            result.Code = task.Code;
            // Integer flags become booleans through > 0, so a value of 2 reads as true;
            // IsSupplierOrder below instead tests == 1, so a value of 2 there reads as false.
            result.IsDeleted = task.Deleted > 0;
            // Profile, category and matter type are looked up by external id at this moment, so
            // they resolve only if those records were translated earlier.
            result.Profile = Application.Instance.Profiles.GetByExternalId(task.ProfileId);
            result.MatterCategory = Application.Instance.MatterCategories.GetByExternalId(task.MatterCategoryId);
            result.MatterType = Application.Instance.MatterTypes.GetByExternalId(task.MatterTypeId);
            result.IsBillable = task.IsBillable > 0;
            result.IsFirmTime = task.IsFirmTime > 0;
            result.IncludesTax = task.IncludesTax > 0;
            result.RateNumber = task.RateNumber;
            result.RateValue = task.RateValue;
            result.Type = task.Type;
            result.DefaultQuantity = task.DefaultHoursQuantity;
            result.IsPersonalExpense = task.IsPersonalExpense > 0;
            result.IsFixedFee = task.IsFixedFee > 0;
            result.IsSupplierOrder = task.IsSupplierOrder == 1;

            // Tasks are always saved, and deletion is recorded only through the IsDeleted flag;
            // Delete is never called for a task.
            result.Save();
            return result;
        }

        /// <summary>
        /// To translate the a LA client object into local client
        /// </summary>
        /// <param name="client"></param>
        /// <returns></returns>
        public static Client Translate(LaClient client)
        {
            // Clients are keyed on CodeUnique rather than a numeric Id, and the same value is
            // written back as ExternalId below.
            Client result = Application.Instance.Clients.GetByExternalId(client.CodeUnique);

            if (result == null)
            {
                if (client.IsDeleted > 0)
                    return null;
                result = Application.Instance.Clients.AddNew();
            }

            result.ExternalId = client.CodeUnique;
            result.Email = client.Email;
            result.Fax = client.PhoneAreaCode4;
            // IsDeleted is always cleared here, because a deleted client is removed through Delete
            // below rather than kept with the flag set.
            result.IsDeleted = false;
            result.LongName = client.LongName;
            result.Phone1 = client.Phone1;
            result.Phone2 = client.Phone2;
            result.Phone3 = client.Phone3;
            result.ShortName = client.ShortName;

            if (client.IsDeleted > 0)
                result.Delete();
            else
                result.Save();
            return result;
        }

        /// <summary>
        /// To translate the a LA MatterCategory object into local category
        /// </summary>
        /// <param name="category"></param>
        /// <returns></returns>
        public static MatterCategory Translate(LaMatterCategory category)
        {
            MatterCategory result = Application.Instance.MatterCategories.GetByExternalId(category.CodeUnique);

            if (result == null)
            {
                if (category.Deleted > 0)
                    return null;
                result = Application.Instance.MatterCategories.AddNew();
            }

            result.ExternalId = category.CodeUnique;
            // Categories both set IsDeleted and call Delete, so the flag is already true on the
            // object that is returned after deletion.
            result.IsDeleted = category.Deleted > 0;
            result.LongName = category.LongName;
            result.ShortName = category.ShortName;

            if (category.Deleted > 0)
                result.Delete();
            else
                result.Save();
            return result;
        }

        /// <summary>
        /// To translate the a LA Profile object into local Profile
        /// </summary>
        /// <param name="profile"></param>
        /// <returns></returns>
        public static Profile Translate(LaProfile profile)
        {
            // Profiles follow the same pattern as clients: a deleted profile that is missing
            // locally returns null, an existing one is deleted, and otherwise only Name is
            // refreshed and saved.
            Profile result = Application.Instance.Profiles.GetByExternalId(profile.CodeUnique);

            if (result == null)
            {
                if (profile.IsDeleted > 0)
                    return null;
                result = Application.Instance.Profiles.AddNew();
            }

            result.ExternalId = profile.CodeUnique;
            result.Name = profile.Name;

            if (profile.IsDeleted > 0)
                result.Delete();
            else
                result.Save();
            return result;
        }

        /// <summary>
        /// To translate the a LA MatterType object into local matter type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static MatterType Translate(LaMatterType type)
        {
            MatterType result = Application.Instance.MatterTypes.GetByExternalId(type.CodeUnique);

            if (result == null)
            {
                if (type.Deleted > 0)
                    return null;
                result = Application.Instance.MatterTypes.AddNew();
            }

            result.ExternalId = type.CodeUnique;
            result.IsDeleted = type.Deleted > 0;
            result.Name = type.Name;
            result.State = type.State;
            // The parent category is resolved by external id, so categories need to be translated
            // before matter types for this link to be filled in.
            result.MatterCategory = Application.Instance.MatterCategories.GetByExternalId(type.MatterCategoryId);

            // IsDeleted was assigned from type.Deleted just above, so this branch takes the same
            // decision as the deleted check at the top of the method.
            if (result.IsDeleted)
                result.Delete();
            else
                result.Save();
            return result;
        }

        /// <summary>
        /// To translate the a LA PaymentMethod object into local payment method
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static PaymentMethod Translate(LaPaymentMethod type)
        {
            PaymentMethod result = Application.Instance.PaymentMethods.GetByExternalId(type.CodeUnique);

            // Payment methods have no deletion handling: a missing one is always created, and
            // every call ends in Save.
            if (result == null)
            {
                result = Application.Instance.PaymentMethods.AddNew();
            }

            result.ExternalId = type.CodeUnique;
            result.MethodTypeId = type.MethodTypeId;
            result.MethodTypeName = type.MethodTypeName;
            result.Name = type.Name;

            result.Save();

            return result;
        }

        /// <summary>
        /// Translate a LAMatter to a Timesheet Matter 
        /// </summary>
        /// <param name="matter">The external LAMatter object to translate from</param>
        /// <returns>The translated Matter object which represents the local copy of the external data</returns>
        public static Matter Translate(LaMatter matter)
        {
            // Try to see if we can get it from cache
            Matter result = Application.Instance.Matters.GetByExternalId(matter.Id);
            LogHelper.LogInfo("EntityTranslatorService.Translate(LaMatter matter) - Searching for Matter with External ID:" +
                matter.Id + " in App.Matters cache");

            // Still doesnt exist, then create a new one.
            if (Matter.IsNullOrEmpty(result))
            {
                // A removed matter that was never stored locally is dropped with a null return; a
                // removed matter that does exist locally goes on to be deleted below.
                if (matter.Removed > 0)
                {
                    LogHelper.LogInfo("EntityTranslatorService.Translate(LaMatter matter) - Matter with External ID:" +
                        matter.Id + " removed.");
                    return null;
                }

                result = Application.Instance.Matters.AddNew();
                LogHelper.LogInfo("EntityTranslatorService.Translate(LaMatter matter) - Matter with External ID:" +
                    matter.Id + " DOES NOT EXIST in App.Matters cache");
            }

            result.ExternalId = matter.Id;

            result.LeapDocumentsId = matter.DocumentsId;
            result.DebtorsBalance = matter.DebtorsBalance;
            result.ClientShortName = matter.ClientShortName;
            // BilledFees arrives as text and is changed only when it is non-empty, so an empty
            // value keeps the previous figure. Convert.ToDecimal parses with the current culture
            // and throws on unparsable text, and nothing here catches that exception.
            if (!String.IsNullOrEmpty(matter.BilledTimeExcludingGST))
                result.BilledFees = Convert.ToDecimal(matter.BilledTimeExcludingGST);
            result.WarnForEstimates = matter.WarnForEstimates > 0;
            result.EstimatedDisb = matter.EstimatedDisbursementsExcludingGST;
            result.EstimatedFees = matter.EstimatedFeesExcludingGST;
            result.FileNumber = matter.FileNumber;
            result.IsArchived = matter.Archived > 0;
            result.IsCompleted = matter.CompleteConfirmation > 0;
            result.IsDeleted = matter.Removed > 0;
            result.Nickname = matter.Nickname;
            result.ShortDescription = matter.ShortDescription;
            result.TrustAvailable = matter.TrustAvailable;
            result.UnbilledDisb = matter.UnbilledDisbursementsIncludingGST;
            result.UnbilledTime = matter.UnbilledTimeExcludingGST;
            result.SpecialFeeType = matter.SpecialFeeType;

            // Staff, client, category and type links are resolved by external id against the
            // current collections, so a referenced record that has not been translated yet is not
            // linked until this matter is translated again.
            result.StaffActing = Application.Instance.StaffMembers.GetByExternalId(matter.StaffActingId);
            result.StaffResponsible = Application.Instance.StaffMembers.GetByExternalId(matter.StaffResponsibleId);
            result.Client = Application.Instance.Clients.GetByExternalId(matter.ClientId);
            result.Category = Application.Instance.MatterCategories.GetByExternalId(matter.CategoryId);
            result.Type = Application.Instance.MatterTypes.GetByExternalId(matter.TypeId);

            // Output to database.
            if (result.IsDeleted)
                result.Delete();
            else
                result.Save();

            // If it's the active matter, keep referernce in synch
            if (Application.Instance.Matters != null && Application.Instance.Matters.ActiveMatter != null)
            {
                // When the updated matter has the same external id as the active matter,
                // ActiveMatter is pointed at the new object so it reflects the fresh values. This
                // also happens when the matter has just been deleted.
                if (result.ExternalId == Application.Instance.Matters.ActiveMatter.ExternalId)
                {
                    Application.Instance.Matters.ActiveMatter = result;
                }
            }

            return result;
        }

        #region Translate Cost Recovery
        /// <summary>
        /// Translate Cost Recovery Entry in Timesheing App into Cost Recovery entry in LAC
        /// </summary>
        /// <param name="costRecovery"></param>
        /// <returns></returns>
        public static LaCostRecovery Translate(CostRecovery costRecovery)
        {
            // Outbound direction: a new LaCostRecovery is built from the local cost recovery on
            // every call, and nothing is saved or looked up on the La side.
            LaCostRecovery lac = new LaCostRecovery();

            lac.Id                  = costRecovery.ExternalId;
            lac.UUIDString          = costRecovery.UUIDString;
            lac.InvStatusSeqNumber  = costRecovery.InvStatusSeqNumber;
            lac.LacSeqNumber        = costRecovery.LacSeqNumber;
            lac.TsSeqNumber         = costRecovery.TsSeqNumber;
            // Boolean flags are passed through GeneralUtilities.ToInt32 because the La object
            // holds integer flags; the inbound translators read those same flags back with > 0.
            lac.Billable            = GeneralUtilities.ToInt32(costRecovery.IsBillable);
            lac.Comments            = costRecovery.Comments;
            lac.DateStart           = costRecovery.DateStart;
            lac.Deleted             = GeneralUtilities.ToInt32(costRecovery.IsDeleted);
            lac.Description         = costRecovery.Description;
            lac.FirmCost            = GeneralUtilities.ToInt32(costRecovery.IsFirmCost);
            lac.Hold                = GeneralUtilities.ToInt32(costRecovery.IsHeld);
            lac.IncludesTax         = GeneralUtilities.ToInt32(costRecovery.IncludesTax);
            lac.InvoiceId           = costRecovery.InvoiceId;
            lac.Quantity            = costRecovery.Quantity;            
            lac.ValueEach           = costRecovery.Each;
            lac.PersonalExpense     = GeneralUtilities.ToInt32(costRecovery.IsPersonalExpense);
            lac.RequestUUID         = costRecovery.RequestUUID.ToString();

            // Personal Expense || SupplierOrder || Nothing
            if (costRecovery.IsPersonalExpense == false)
            {
                // Without a personal expense, both reimbursement flags are false, and
                // SupplierOrder is 1 only when the expense type is SupplierOrder.
                lac.ReimbursePaid       = false;
                lac.ReimburseRequired   = false;

                if (costRecovery.PersonalExpense == ExpenseType.SupplierOrder)
                {
                    lac.SupplierOrder = 1;
                }
                else
                {
                    lac.SupplierOrder = 0;
                }
            }
            else
            {
                    // For personal expenses SupplierOrder is always 0, and the subtype sets the
                    // reimbursement pair: NotRequired gives paid false and required false,
                    // Required gives false and true, and Paid gives true and true. Any other
                    // subtype value leaves both flags unassigned.
                    lac.SupplierOrder = 0;
                    // PersonalExpense - EXPENSE
                    if (costRecovery.PersonalExpenseSubType == ExpenseSubType.NotRequired)
                    {
                        lac.ReimbursePaid       = false;
                        lac.ReimburseRequired   = false;
                    }
                    // PersonalExpense - STAFF
                    else if (costRecovery.PersonalExpenseSubType == ExpenseSubType.Required)
                    {                   
                        lac.ReimbursePaid       = false;
                        lac.ReimburseRequired   = true;
                    }
                    // PersonalExpense - STAFF
                    else if (costRecovery.PersonalExpenseSubType == ExpenseSubType.Paid)
                    {
                        lac.ReimbursePaid       = true;
                        lac.ReimburseRequired   = true;
                    }
            }

            lac.PaymentMethodId     = costRecovery.PaymentMethodId;

            // Linking to other entities
            Matter matter = Application.Instance.Matters.GetById(costRecovery.MatterId);
            // Each link is translated from a local id to the external id of the linked record.
            // When a lookup finds nothing, the La field is simply not assigned.
            if (matter != null)
                lac.MatterId = matter.ExternalId;

            Staff staffEnteredBy = Application.Instance.StaffMembers.GetById(costRecovery.StaffEnteredById);
            if (staffEnteredBy != null)
                lac.StaffEnteredById = staffEnteredBy.ExternalId;

            Staff staffBilledBy = Application.Instance.StaffMembers.GetById(costRecovery.StaffId);
            if (staffBilledBy != null)
                lac.StaffBilledById = staffBilledBy.ExternalId;

            Task task = Application.Instance.Tasks.GetById(costRecovery.TaskId);
            if (task != null)
                lac.TaskId = task.ExternalId;

            // Money goes here
            if (costRecovery.IncludesTax == true)
                lac.TotalIncludingTax = costRecovery.Total;
            else
                lac.TotalExcludingTax = costRecovery.Total;

            // Complete or not
            lac.Incompleted = GeneralUtilities.ToInt32(costRecovery.IsValid == false);

            return lac;
        }
        #endregion Translate Cost Recovery

        #region Translate Time Entry

        /// <summary>
        /// Translate the Local Time entry into LAC TimeEntry Structure
        /// </summary>
        /// <param name="timeEntry"></param>
        /// <returns></returns>
        public static LaTimeEntry Translate(TimeEntry timeEntry)
        {
            // Outbound time entry: the same field mapping as the cost recovery translator, plus
            // elapsed time, hours, rate and units, with IsFixedFee sent as NoTimer.
            LaTimeEntry laTimeEntry = new LaTimeEntry();

            laTimeEntry.Id                  = timeEntry.ExternalId;
            laTimeEntry.UUID                = timeEntry.UUIDString;
            laTimeEntry.LacSeqNumber        = timeEntry.LacSeqNumber;
            laTimeEntry.TsSeqNumber         = timeEntry.TsSeqNumber;
            laTimeEntry.InvStatusSeqNumber  = timeEntry.InvStatusSeqNumber;
            laTimeEntry.RequestUUID         = timeEntry.RequestUUID.ToString();
            laTimeEntry.Comments            = timeEntry.Comments;

            DateTime dtResult;
            // DateStart is a string that is parsed with the current culture. If parsing fails,
            // dtResult stays DateTime.MinValue, and that value is still formatted and sent rather
            // than left empty.
            DateTime.TryParse(timeEntry.DateStart, out dtResult);
            // The helper only formats the date part with the current culture's date separator; no
            // conversion to UTC takes place.
            laTimeEntry.DateStart = GetUtcDateStringFromNullableValue(dtResult);

            laTimeEntry.Description         = timeEntry.Description;
            laTimeEntry.ElapsedTime         = timeEntry.ElapsedString;
            // Hours are taken from the value already rounded to five decimal places, not from the
            // raw quantity.
            laTimeEntry.Hours               = timeEntry.HoursQuantityRoundedTo5DecPlaces;
            laTimeEntry.Rate                = timeEntry.Rate;
            laTimeEntry.TimeStart           = timeEntry.TimeStart;
            laTimeEntry.UnitLength          = timeEntry.UnitLength;
            laTimeEntry.Units               = timeEntry.Units;
            laTimeEntry.InvoiceId           = timeEntry.InvoiceId;
            laTimeEntry.IncludesTax         = GeneralUtilities.ToInt32(timeEntry.IncludesTax);
            laTimeEntry.Hold                = GeneralUtilities.ToInt32(timeEntry.IsHeld);
            laTimeEntry.FirmTime            = GeneralUtilities.ToInt32(timeEntry.IsFirmTime);
            laTimeEntry.Deleted             = GeneralUtilities.ToInt32(timeEntry.IsDeleted);
            laTimeEntry.Billable            = GeneralUtilities.ToInt32(timeEntry.IsBillable);

            // As in the cost recovery version, Total goes only to the including-tax or the
            // excluding-tax field, depending on IncludesTax.
            if (timeEntry.IncludesTax == true)
                laTimeEntry.TotalIncludingTax = timeEntry.Total;
            else
                laTimeEntry.TotalExcludingTax = timeEntry.Total;

            // Retrieve remote object's unique id
            Matter matter = Application.Instance.Matters.GetById(timeEntry.MatterId);
            // The matter link is logged either way, so the logs show whether an entry went out
            // without a matter.
            if (matter != null)
            {
                laTimeEntry.MatterId = matter.ExternalId;

                LogHelper.LogInfo("EntityTranslatorService:Translate(TimeEntry timeEntry) - Matter Attached before sent with Id: " + matter.ExternalId);
            }
            else
            {
                LogHelper.LogInfo("EntityTranslatorService:Translate(TimeEntry timeEntry) - No Matter Attached before sent");
            }

            Staff staffEnteredBy = Application.Instance.StaffMembers.GetById(timeEntry.StaffEnteredById);
            if (staffEnteredBy != null)
                laTimeEntry.StaffEnteredById = staffEnteredBy.ExternalId;

            Staff staffBilledBy = Application.Instance.StaffMembers.GetById(timeEntry.StaffId);
            if (staffBilledBy != null)
                laTimeEntry.StaffBilledById = staffBilledBy.ExternalId;

            Task task = Application.Instance.Tasks.GetById(timeEntry.TaskId);
            if (task != null)
                laTimeEntry.TaskId = task.ExternalId;

            // Complete or not
            laTimeEntry.Incompleted = GeneralUtilities.ToInt32(timeEntry.IsValid == false);

            // No timer
            laTimeEntry.NoTimer = GeneralUtilities.ToInt32(timeEntry.IsFixedFee);

            return laTimeEntry;
        }

        #endregion Translate Time Entry

        #region Write Audit Trail Entries
        /// <summary>
        /// An event to notify the MainForm to write audit trail for timesheet. 
        /// </summary>
        public static event Action<string> AuditEvent;

        /// <summary>
        /// Determine user friendly description of worksheet type
        /// </summary>
        /// <param name="sheet">Worksheet to describe</param>
        /// <returns>Descriptive string for worksheet type</returns>
        private static string GetWorksheetDescription(Worksheet sheet)
        {
            // Only staff and incomplete worksheets are recognised, and the staff form shows the
            // local Staff.Id. Any other worksheet type yields the "Unknown worksheet" text, which
            // is used only in log messages.
            if (sheet is WorksheetStaff)
            {
                if (sheet.Staff == null)
                    return "Staff Worksheet with unknown staff";
                else
                    return "Staff Worksheet: " + sheet.Staff.Id.ToString();
            }
            else if (sheet is WorksheetIncomplete)
            {
                return "Incomplete worksheet";
            }
            // Should never be reached.
            return "Unknown worksheet";
        }
        #endregion

        #region Translate Time Entry
        /// <summary>
        /// Translate a timesheet entry object into a timesheet object.
        /// </summary>
        /// <param name="timeEntry">The timesheet entry object that contains
        /// some external ID as well as also the values of the timesheet entry.</param>
        /// <returns>The translated time entry object.</returns>
        public static TimeEntry Translate(Worksheet owner, LaTimeEntry timeEntry, out bool isTranslated)
        {
            // Inbound time entry for one worksheet. The entry is matched by UUID and applied only
            // if it is new or carries a higher sequence number. A text report is built up as it
            // goes and passed to AuditEvent subscribers, which receive nothing when there are
            // none.
            LogHelper.LogInfo("EntityTranslatorService.Translate(LaTimeEntry timeEntry) - Searching for TimeEntry with External ID:" +
                timeEntry.Id + " in TimeEntries cache of " + GetWorksheetDescription(owner));
            // For an entry that is new locally, the "before" values stay 0, so the later check for
            // a removed matter never fires for it.
            bool tryToAdd = false; // Try to add to the time entry list
            bool toSync = false; // Indicate whether the record should be synchronised down.
            int beforeEntryMatterId = 0;
            int beforeEntryLacSeq = 0;
            StringBuilder translateReport = new StringBuilder();

            TimeEntry result;
            // The search covers only this owner's TimeEntries list, by UUID and not by external
            // id, so an entry held only in another worksheet counts as new here.
            result = owner.WorkSheetData.TimeEntries.GetTimeEntryByUUID(timeEntry.UUID);

            if (result != null)
            {
                translateReport.AppendLine("Received updated time entry from LAC.");
                translateReport.AppendLine(AuditTrailListener.LaTimeEntryToString(timeEntry));
                translateReport.AppendLine("Local entry before update:");
                translateReport.AppendLine(Leap.Timesheet.ObjectModel.AuditTrail.AuditTrailListener.TimeEntryToString(result));
                beforeEntryMatterId = result.MatterId;
                beforeEntryLacSeq = result.LacSeqNumber;
                translateReport.AppendFormat("Local LacSeqNumber:{0} Remote:{1} Sync needed:{2}\n", result.LacSeqNumber, timeEntry.LacSeqNumber, result.LacSeqNumber < timeEntry.LacSeqNumber);

                // A sync is needed when either the remote LacSeqNumber or the remote
                // InvStatusSeqNumber is greater than the local one. For example, local 4 against
                // remote 5 sets toSync, while 5 against 5 leaves it unchanged. A local value that
                // is higher is only logged as an error, and the remote data is not applied.
                if (result.LacSeqNumber < timeEntry.LacSeqNumber)
                    toSync = true;
                else if (result.LacSeqNumber > timeEntry.LacSeqNumber)
                {
                    LogHelper.LogError("EntityTranslatorService:Translate(Worksheet Owner, LaTimeEntry timeEntry) - LAC seq number of local record is higher than the same record in server");
                }

                translateReport.AppendFormat("Local InvStatusSeqNumber:{0} Remote:{1} Sync needed:{2}\n", result.InvStatusSeqNumber, timeEntry.InvStatusSeqNumber, result.InvStatusSeqNumber < timeEntry.InvStatusSeqNumber);
                if (result.InvStatusSeqNumber < timeEntry.InvStatusSeqNumber)
                    toSync = true;
                else if (result.InvStatusSeqNumber > timeEntry.InvStatusSeqNumber)
                {
                    LogHelper.LogError("EntityTranslatorService:Translate(Worksheet Owner, LaTimeEntry timeEntry) - LAC invoice seq number of local record is higher than the same record in server");
                }

                LogHelper.LogInfo("EntityTranslatorService.Translate(Worksheet Owner, LaTimeEntry timeEntry) - TimeEntry with External ID:" +
                    timeEntry.Id + " EXIST in App.TimeEntries cache");
            }
            else
            {
                // New-entry path. An entry whose MatterId is above 0 but has no local matter is
                // refused, while a MatterId of 0 or less means no matter at all and is allowed
                // through.
                translateReport.AppendLine("Received new time entry from LAC.");
                translateReport.AppendLine(AuditTrailListener.LaTimeEntryToString(timeEntry));

                // Do not add time entry to that matter
                if (timeEntry.MatterId > 0 && Application.Instance.Matters.GetByExternalId(timeEntry.MatterId) == null)
                {
                    // The refusal is still reported to AuditEvent subscribers, and isTranslated is
                    // false so the caller can tell it apart from a successful translation.
                    translateReport.AppendLine("Matter is deleted.  Entry will not by synchronised");
                    if (AuditEvent != null)
                    {
                        AuditEvent(translateReport.ToString());
                    }

                    isTranslated = false;
                    return null;
                }

                DateTime dtValue;
                // A failed parse leaves DateTime.MinValue, which is then tested against the date
                // filter like any other date.
                DateTime.TryParse(timeEntry.DateStart, out dtValue);

                // The second argument is false, the same position the entity overloads below fill
                // with their isDirty parameter.
                result = new TimeEntry(owner, false);

                // See if date is inside the period.
                if (Application.Instance.DateFilter.IsInsidePeriod(dtValue))
                {
                    translateReport.AppendLine("Start date IS in date filter period");
                    // Only entries inside the filter period can be added to the worksheet list;
                    // entries outside it are still applied and saved below, just not listed.
                    tryToAdd = true;
                }
                else
                    translateReport.AppendLine("Start date IS NOT in date filter period");

                // Try to synchronise it. it contains some newer infor than local app.
                toSync = true;

                LogHelper.LogInfo("EntityTranslatorService.Translate(LaTimeEntry timeEntry) - TimeEntry with External ID:" +
                    timeEntry.Id + " DOES NOT EXIST in App.TimeEntries cache");
            }

            translateReport.AppendFormat("TryToAdd:{0} ToSync:{1} CurrentMatterId:{2} BeforeLacSeq:{3}\n", tryToAdd, toSync, beforeEntryMatterId, beforeEntryLacSeq);

            // AuditEvent fires once per call with the whole report, including for existing entries
            // where nothing needs syncing.
            if (AuditEvent != null)
            {
                AuditEvent(translateReport.ToString());
            }

            if (toSync)
            {
                // Remote values are copied into the local object only when toSync is set;
                // otherwise the local entry is returned untouched.
                result.Translate(timeEntry);

                // Matter removed on server, local client has matter though
                if (beforeEntryMatterId > 0 && timeEntry.MatterId <= 0)
                { 
                    // The sequence number is read after Translate, so this log line shows the old
                    // and new values when the server has dropped the matter. The entry itself is
                    // not otherwise handled differently.
                    int lacSequence = result.LacSeqNumber;
                    LogHelper.LogInfo("Matter Removed by Synchroniser. Id: "+result.Id+" ExternalId: "+result.ExternalId
                        +" Comments: "+result.Comments+ " Syn Status "+result.IsSynchronising +" Old LAC: "+beforeEntryLacSeq+" New LAC "+lacSequence);
                }

                if (tryToAdd)
                {
                    // An incomplete worksheet accepts only entries that are neither valid nor
                    // deleted, while a staff worksheet accepts any entry. For other worksheet
                    // types nothing is added, but the entry is still saved.
                    if (owner is WorksheetIncomplete)
                    {
                        if (result.IsValid == false && result.IsDeleted == false)
                        {
                            owner.WorkSheetData.TimeEntries.Add(result);
                            LogHelper.LogInfo("Synchroniser: TimeEntry Added to Incomplete List: " + result.ExternalId + " Total: " + owner.WorkSheetData.CostRecoveries.Count + " IsValid: " + result.IsValid + " IsDeleted " + result.IsDeleted);
                        }
                    }
                    else if (owner is WorksheetStaff)
                    {
                        owner.WorkSheetData.TimeEntries.Add(result);
                        LogHelper.LogInfo("Synchroniser: TimeEntry Added to Staff List: " + result.ExternalId + " Total: " + owner.WorkSheetData.CostRecoveries.Count + " IsValid: " + result.IsValid + " IsDeleted " + result.IsDeleted);
                    }

                }

                // Save(true) runs for every synced entry, whether or not it was added to the list.
                result.Save(true);

                // add the proper functions to synchronisers according to certain status changes
                if (owner is WorksheetStaff && result.IsSavedLocally)
                {
                    // For a staff worksheet whose entry was saved locally, entries that are
                    // invalid and not deleted go to the time entry synchroniser's Update, and
                    // every other entry goes to its Remove.
                    if (result.IsValid == false && result.IsDeleted == false)
                        TimeEntrySynchroniser.Instance.Update(result);
                    else
                        TimeEntrySynchroniser.Instance.Remove(result);
                }
            }

            // isTranslated mirrors toSync: true for new or newer entries, false when an existing
            // entry was already current. In that second case the unchanged local object is still
            // returned.
            isTranslated = toSync;
            return result;
        }
        #endregion

        #region Translate Cost Recovery
        /// <summary>
        /// Translate a timesheet entry object into a timesheet object.
        /// </summary>
        /// <param name="costRecovery">The timesheet entry object that contains
        /// some external ID as well as also the values of the timesheet entry.</param>
        /// <returns>The translated time entry object.</returns>
        public static CostRecovery Translate(Worksheet owner, LaCostRecovery costRecovery, out bool isTranslated)
        {
            // isTranslated is set first so that the early null return for a missing matter leaves
            // it false. This cost recovery version builds no audit report and makes no
            // synchroniser calls.
            isTranslated = false;
            LogHelper.LogInfo("EntityTranslatorService.Translate(Worksheet Owner, LaCostRecovery costRecovery) - Searching for CostRecovey with External ID:" +
                costRecovery.Id + " in CostRecovery cache");
            bool tryToAdd = false;
            bool toSync = false;

            // Retrieve from cost recovery list
            CostRecovery result;
            // Matching is by UUID within this owner's CostRecoveries list only, as with time
            // entries.
            CostRecovery temp = owner.WorkSheetData.CostRecoveries.GetCostRecoveryByUUID(costRecovery.UUIDString);
            if (temp != null)
            {
                result = temp;
                
                // The same sequence comparison as for time entries: a greater remote LacSeqNumber
                // or InvStatusSeqNumber triggers the sync, and a higher local value is only
                // logged.
                if (result.LacSeqNumber < costRecovery.LacSeqNumber)
                    toSync = true;
                else if (result.LacSeqNumber > costRecovery.LacSeqNumber)
                {
                    LogHelper.LogError("EntityTranslatorService:Translate(Worksheet Owner, LaCostRecovery costRecovery) - LAC seq number of local record is higher than the same record in server");
                }

                if (result.InvStatusSeqNumber < costRecovery.InvStatusSeqNumber)
                    toSync = true;
                else if (result.InvStatusSeqNumber > costRecovery.InvStatusSeqNumber)
                {
                    LogHelper.LogError("EntityTranslatorService:Translate(Worksheet Owner, LaTimeEntry timeEntry) - LAC invoice seq number of local record is higher than the same record in server");
                }

                LogHelper.LogInfo("EntityTranslatorService.Translate(Worksheet Owner, LaCostRecovery costRecovery)) - CostRecovery with External ID:" +
                    costRecovery.Id + " EXIST in CostRecovery cache");
            }
            else
            {
                // Do not add cost recovery to that matter
                if (costRecovery.MatterId > 0 && Application.Instance.Matters.GetByExternalId(costRecovery.MatterId) == null)
                    return null;

                DateTime dtValue;
                // A failed parse leaves DateTime.MinValue, which is then checked against the date
                // filter.
                DateTime.TryParse(costRecovery.DateStart, out dtValue);

                result = new CostRecovery(owner, false);
                // See if date is inside the period.
                if (Application.Instance.DateFilter.IsInsidePeriod(dtValue))
                    tryToAdd = true;

                toSync = true;
            }
                       
            if (toSync)
            {
                // Remote values are applied only for new or newer records; otherwise the existing
                // local object comes back unchanged.
                result.Translate(costRecovery);

                if (tryToAdd)
                {
                    // Same listing rule as for time entries: an incomplete worksheet takes only
                    // entries that are invalid and not deleted, and a staff worksheet takes any
                    // entry.
                    if (owner is WorksheetIncomplete)
                    {
                        if (result.IsValid == false && result.IsDeleted == false)
                        {
                            owner.WorkSheetData.CostRecoveries.Add(result);
                            LogHelper.LogError("Synchroniser: CR Added: " + result.ExternalId + " Total: " + owner.WorkSheetData.CostRecoveries.Count + " IsValid: " + result.IsValid + " IsDeleted " + result.IsDeleted);
                        }
                    }
                    else if (owner is WorksheetStaff)
                    {
                        owner.WorkSheetData.CostRecoveries.Add(result);
                    }
                }

                // The record is saved even when it falls outside the date period and was not added
                // to the list.
                result.Save(true);
            }

            isTranslated = toSync;
            return result;
        }
        #endregion

        #region Translate Special Fee

        /// <summary>
        /// Translate the LA special fee into Timesheet application's special Fee entity
        /// </summary>
        /// <param name="fee"></param>
        /// <returns></returns>
        public static SpecialFee Translate(LaSpecialFeeSchedule fee)
        {
            // Try to see if we can get it from cache
            SpecialFee result = Application.Instance.SpecialFees.GetByExternalId(fee.Id);

            // Still doesnt exist, then create a new one.
            if (result == null)
            {
                // A deleted fee that is missing locally yields null; an existing one is refreshed
                // and then deleted.
                if (fee.IsDeleted > 0)
                    return null;
                result = Application.Instance.SpecialFees.AddNew();
            }

            result.BillingNumber = fee.BillingRateNumber;
            result.BillingRate = fee.BillingRate;
            result.ExternalId = fee.Id;
            result.Name = fee.Description;
            // Staff and task links resolve only if those records were translated before this fee.
            result.Staff = Application.Instance.StaffMembers.GetByExternalId(fee.StaffId);
            result.Task = Application.Instance.Tasks.GetByExternalId(fee.TaskId);
            result.UnitLength = fee.UnitLength;

            // Output to database.
            if (fee.IsDeleted > 0)
                result.Delete();
            else
                result.Save();

            return result;
        }
        #endregion

        #region Translate Client Special Fee
        /// <summary>
        /// Same lookup, create, and delete-or-save pattern keyed on fee.Id. Client, matter and
        /// special fee are linked by external id, so all three must already be translated for the
        /// links to resolve.
        /// </summary>
        public static ClientSpecialFee Translate(LaClientSpecialFee fee)
        {
            ClientSpecialFee result = Application.Instance.ClientSpecialFees.GetByExternalId(fee.Id);

            // Still doesnt exist, then create a new one.
            if (result == null)
            {
                if (fee.IsDeleted > 0)
                    return null;
                result = Application.Instance.ClientSpecialFees.AddNew();
            }
            result.Client = Application.Instance.Clients.GetByExternalId(fee.ClientId);
            result.Matter = Application.Instance.Matters.GetByExternalId(fee.MatterId);
            result.SpecialFee = Application.Instance.SpecialFees.GetByExternalId(fee.SpecialFeeId);
            result.ExternalId = fee.Id;

            // Output to database.
            if (fee.IsDeleted > 0)
                result.Delete();
            else
                result.Save();

            return result;
        }

        #endregion

        /// <summary>
        /// Translate Cost Recovery from LLBL return Query code dataset
        /// </summary>
        /// <param name="owner">Worksheet owner</param>
        /// <param name="costRecovery">Cost Recovery data from query</param>
        /// <param name="isDirty">Whether the object is dirty</param>
        /// <returns></returns>
        public static CostRecovery Translate(Worksheet owner, CostRecoveryEntity costRecovery, bool isDirty)
        {
            // Create a new time entry
            CostRecovery result = new CostRecovery(owner, isDirty);

            // Translate the properties from dataset
            result.Translate(costRecovery);
            return result;

        }

        /// <summary>
        /// Builds a new local time entry from a database entity, passing isDirty to the constructor
        /// and leaving the property copying to the entry's own Translate, just as the cost recovery
        /// overload above does.
        /// </summary>
        public static TimeEntry Translate(Worksheet owner, TimeEntryEntity entity, bool isDirty)
        {
            // Create a new time entry
            TimeEntry result = new TimeEntry(owner, isDirty);

            // Translate the properties from dataset
            result.Translate(entity);
            return result;
        }

        /// <summary>
        /// Copies every database field onto an existing time entry. Nullable numbers become 0,
        /// nullable flags become false, a missing UUID becomes the text of Guid.Empty, and a null
        /// DateStart becomes an empty string.
        /// </summary>
        public static void PopulateTimeEntry(TimeEntryEntity entity, ref TimeEntry result)
        {
            result.Id               = entity.Id;
            // For example, a null ExternalId gives 0, the same value as an entry that has never
            // been sent to the server.
            result.ExternalId       = entity.ExternalId ?? 0;
            result.UUIDString       = GetStringFromNullableValue(entity.Uuid);
            result.LacSeqNumber     = entity.LacSeqNumber ?? 0;
            result.TsSeqNumber      = entity.TsSeqNumber ?? 0;
            result.InvStatusSeqNumber= entity.InvoiceStatusSeqNumber ?? 0;
            result.StaffId          = entity.StaffId ?? 0;
            result.StaffEnteredById = entity.StaffEnteredById ?? 0;
            result.MatterId         = entity.MatterId ?? 0;
            result.TaskId           = entity.TaskId ?? 0;
            result.InvoiceId        = entity.InvoiceId ?? 0;
            result.Description      = entity.Description;
            result.Comments         = entity.Comments;
            result.DateStart        = GetUtcDateStringFromNullableValue(entity.DateStart);
            result.TimeStart        = entity.TimeStart;
            result.Elapsed          = entity.Elapsed ?? 0;
            result.UnitLength       = entity.UnitLength ?? 0;
            result.Rate             = entity.Rate ?? 0;
            // Total is set through SetTotal rather than by assignment, unlike the other fields
            // here.
            result.SetTotal(entity.Total ?? 0);
            result.IncludesTax      = entity.IncludesTax ?? false;
            result.IsBillable       = entity.IsBillable ?? false;
            result.IsFirmTime       = entity.IsFirmTime ?? false;
            result.IsDeleted        = entity.IsDeleted ?? false;
            result.IsHeld           = entity.IsHeld ?? false;
            result.Version          = entity.Version ?? 0;
            result.VersionOnServer  = entity.VersionOnServer ?? 0;
            result.IsFixedFee       = entity.IsFixedFee ?? false;

            // MarkClean runs only after every field has been assigned, so whatever it records
            // reflects the fully populated entry.
            result.MarkClean();
        }

        /// <summary>
        /// Generate a GUID string value
        /// </summary>
        /// <param name="value">GUID value</param>
        /// <returns>GUID string</returns>
        public static string GetStringFromNullableValue(Guid? value)
        {
            // A null value produces the text of Guid.Empty rather than null, so callers always get
            // a GUID-formatted string. Otherwise the Guid's standard hyphenated form is returned.
            if (value == null)
            {
                return Guid.Empty.ToString();
            }
            else
                return value.ToString();
        }

        private static string GetUtcDateStringFromNullableValue(DateTime? value)
        {
            // A null value gives an empty string. Otherwise only the date part is formatted, with
            // "/" replaced by the current culture's date separator and no time zone conversion.
            if (value == null)
                return string.Empty;
            else
                return string.Format("{0:yyyy/MM/dd}", value);
        }

        #region Translate Db4o TE Object to LLBL TimeEntryEntity Object
        /// <summary>
        /// Local cost recovery to database entity. The ids are copied unchanged as local ids, and
        /// DateStart is parsed back from its string form.
        /// </summary>
        public static CostRecoveryEntity TranslateTsToLLBL(CostRecovery entry)
        {
            CostRecoveryEntity item = new CostRecoveryEntity();

            item.Id                         = entry.Id;
            item.ExternalId                 = entry.ExternalId;
            item.Uuid                       = entry.UUID;
            item.LacSeqNumber               = entry.LacSeqNumber;
            item.TsSeqNumber                = entry.TsSeqNumber;
            item.InvoiceStatusSeqNumber     = entry.InvStatusSeqNumber;
            item.StaffId                    = entry.StaffId;
            item.StaffEnteredById           = entry.StaffEnteredById;
            item.MatterId                   = entry.MatterId;
            item.TaskId                     = entry.TaskId;
            item.PaymentMethodId            = entry.PaymentMethodId;
            item.InvoiceId                  = entry.InvoiceId;
            item.Description                = entry.Description;
            item.Comments                   = entry.Comments;

            // Time stored in DateStart must be in local time
            DateTime dtResult;
            // An unparsable date, or one earlier than SqlDateTime.MinValue, is stored as null, as
            // in the time entry overload.
            if (DateTime.TryParse(entry.DateStart, out dtResult) && dtResult >= SqlDateTime.MinValue.Value)
                item.DateStart = dtResult;
            else
                item.DateStart = null;

            item.TimeStart                  = entry.TimeStart;
            item.Each                       = entry.Each;
            item.Total                      = entry.Total;
            item.IncludesTax                = entry.IncludesTax;
            item.IsBillable                 = entry.IsBillable;
            item.IsFirmCost                 = entry.IsFirmCost;
            item.IsDeleted                  = entry.IsDeleted;
            item.IsHeld                     = entry.IsHeld;
            // The expense type is stored as its enum name, and for StaffExpense the subtype name
            // is appended after a hyphen. For example, StaffExpense with Paid is stored as
            // StaffExpense-Paid.
            item.PersonalExpense            = entry.PersonalExpense.ToString();
            if (entry.PersonalExpense == ExpenseType.StaffExpense)
                item.PersonalExpense += "-" + entry.PersonalExpenseSubType.ToString();
            item.Version                    = entry.Version;
            item.VersionOnServer            = entry.VersionOnServer;
            item.Quantity                   = entry.Quantity;

            return item;
        }
        #endregion

        #region Translate TS TE Object to LLBL TimeEntryEntity Object
        /// <summary>
        /// Local time entry to database entity, with the same field set as PopulateTimeEntry reads
        /// back plus HoursQuantity.
        /// </summary>
        public static TimeEntryEntity TranslateTsToLLBL(TimeEntry entry)
        {
            TimeEntryEntity item = new TimeEntryEntity();

            item.Id                         = entry.Id;
            item.ExternalId                 = entry.ExternalId;
            item.Uuid                       = entry.UUID;
            item.LacSeqNumber               = entry.LacSeqNumber;
            item.TsSeqNumber                = entry.TsSeqNumber;
            item.InvoiceStatusSeqNumber     = entry.InvStatusSeqNumber;
            item.StaffId                    = entry.StaffId;
            item.StaffEnteredById           = entry.StaffEnteredById;
            item.MatterId                   = entry.MatterId;
            item.TaskId                     = entry.TaskId;
            item.InvoiceId                  = entry.InvoiceId;
            item.Description                = entry.Description;
            item.Comments                   = entry.Comments;

            // Time stored in DateStart must be in local time
            DateTime dtResult;

            // Comparing the DateTime with SqlDateTime.MinValue converts it to SqlDateTime and
            // yields a SqlBoolean, which the if can test. Dates earlier than the lowest value a
            // SQL Server datetime accepts are stored as null, as are unparsable ones.
            if (DateTime.TryParse(entry.DateStart, out dtResult))
                if (dtResult >= SqlDateTime.MinValue)
                    item.DateStart = dtResult;
                else
                    item.DateStart = null;
            else
                item.DateStart = null;

            item.TimeStart                  = entry.TimeStart;
            item.Elapsed                    = entry.Elapsed;
            item.UnitLength                 = entry.UnitLength;
            item.Rate                       = entry.Rate;
            item.Total                      = entry.Total;
            item.IncludesTax                = entry.IncludesTax;
            item.IsBillable                 = entry.IsBillable;
            item.IsFirmTime                 = entry.IsFirmTime;
            item.IsDeleted                  = entry.IsDeleted;
            item.IsHeld                     = entry.IsHeld;
            item.Version                    = entry.Version;
            item.VersionOnServer            = entry.VersionOnServer;
            item.IsFixedFee                 = entry.IsFixedFee;
            item.HoursQuantity              = entry.HoursQuantity;

            return item;
        }
        #endregion

        #region Translate LaTwo TE Object to LLBL TimeEntryEntity Object
        /// <summary>
        /// Incoming La time entry to database entity. Staff, matter and task ids are copied as the
        /// La values, with no translation to local ids, and StaffId is taken from StaffBilledById.
        /// </summary>
        public static TimeEntryEntity TranslateLaToLLBL(LaTimeEntry laTimeEntry)
        {
            TimeEntryEntity item = new TimeEntryEntity();

            // The UUID string is converted through GeneralUtilities.GetGuidFromString before it is
            // stored.
            item.Uuid                       = GeneralUtilities.GetGuidFromString(laTimeEntry.UUID);
            item.ExternalId                 = laTimeEntry.Id;
            item.LacSeqNumber               = laTimeEntry.LacSeqNumber;
            item.TsSeqNumber                = laTimeEntry.TsSeqNumber;
            item.InvoiceStatusSeqNumber     = laTimeEntry.InvStatusSeqNumber;
            item.StaffId                    = laTimeEntry.StaffBilledById;
            item.StaffEnteredById           = laTimeEntry.StaffEnteredById;
            item.MatterId                   = laTimeEntry.MatterId;
            item.TaskId                     = laTimeEntry.TaskId;
            item.Description                = laTimeEntry.Description;
            item.Comments                   = laTimeEntry.Comments;

            DateTime dtResult;
            if (DateTime.TryParse(laTimeEntry.DateStart, out dtResult) && dtResult >= SqlDateTime.MinValue.Value)
                item.DateStart = dtResult;
            else
                item.DateStart = null;

            item.TimeStart                  = laTimeEntry.TimeStart;
            item.UnitLength                 = laTimeEntry.UnitLength;
            item.Rate                       = laTimeEntry.Rate;
            // Integer flags become booleans through > 0, the reverse of the ToInt32 conversions
            // done on the outbound side.
            item.IncludesTax                = laTimeEntry.IncludesTax > 0;
            item.IsBillable                 = laTimeEntry.Billable > 0;
            item.IsFirmTime                 = laTimeEntry.FirmTime > 0;
            item.IsDeleted                  = laTimeEntry.Deleted > 0;
            item.IsHeld                     = laTimeEntry.Hold > 0;

            // CODE: Sample input value of "00:04:03"
            try
            {
                // ElapsedTime is read at fixed positions as two-digit hours, minutes and seconds.
                // For example, 00:04:03 gives 0, 4 and 3, a TimeSpan of 243 seconds, and Elapsed
                // of 243. A null value, a shorter string or non-digits throw, the empty catch
                // swallows the exception, and Elapsed is left unassigned. Three-digit hours break
                // the fixed positions and end up the same way.
                string elapsedTime = laTimeEntry.ElapsedTime;
                int hour = Int32.Parse(elapsedTime.Substring(0, 2));
                int minute = Int32.Parse(elapsedTime.Substring(3, 2));
                int second = Int32.Parse(elapsedTime.Substring(6, 2));

                TimeSpan elapsed = new TimeSpan(hour, minute, second);
                item.Elapsed = Convert.ToInt32(elapsed.TotalSeconds);
            }
            catch
            {
            }

            item.UnitLength                 = laTimeEntry.UnitLength;
            item.Rate                       = laTimeEntry.Rate;

            // As on the outbound side, IncludesTax decides which of the two La totals becomes the
            // single stored Total.
            if (laTimeEntry.IncludesTax > 0)
                item.Total = laTimeEntry.TotalIncludingTax;
            else
                item.Total = laTimeEntry.TotalExcludingTax;

            item.InvoiceId                  = laTimeEntry.InvoiceId;

            return item;
        }
        #endregion
    }
}
