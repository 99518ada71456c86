/*
 * Plain field-only records for a fixed-width IVR message: a 19-character common header plus one
 * request or reply body class per transaction code. Nothing here parses or formats text.
 * TransactionFunction creates these classes by name through reflection, fills their public fields
 * by case-insensitive name match, and reads typed values back out. Each body field's order and
 * width come from database rows, not from the declaration order here. Adding a field therefore
 * needs both a configured field row and a field whose name matches it ignoring case. Int, long and
 * decimal fields are parsed from text; all others receive the raw string.
 */
namespace IVR
{
    
    using System;
    
    
    /// <summary>
    /// Transation Header
    /// </summary>
    public class CommonTransHeader
    {
        /// <summary>
        /// GetRequest does not fill these value fields; it keeps the header as a raw string and
        /// reads only the _Size members.
        /// </summary>
        public string MessageType;

        public int MessageType_Size = 1;
        
        public int Version;

        public int Version_Size = 4;
        
        /// <summary>
        /// Starts at offset MessageType_Size + Version_Size = 5; GetRequest reads these two
        /// characters to choose the body class, and it answers only LT and FT.
        /// </summary>
        public string TransactionType;

        public int TransactionType_Size = 2;
        
        public string TraceNumber;

        public int TraceNumber_Size = 10;
        
        public int Counter;

        public int Counter_Size = 2;

        /// <summary>
        /// Sum of the segment sizes: 1 + 4 + 2 + 10 + 2 = 19. GetRequest cuts exactly this many
        /// characters off the front of every message, so changing a _Size value without this total
        /// misaligns every body field.
        /// </summary>
        public int TotalMsgLength = 19;
    }

    /// <summary>
    /// Body of an FT request; GetRequest copies nearly every field onto the logged incoming row and
    /// keys the refill lookup on RxNumber.
    /// </summary>
    public class FillTrans
    {
        /// <summary>
        /// IncomingMessageToClass removes spaces and SetClassProperty strips dots, dashes and
        /// slashes before parsing, so a padded '000012345   ' becomes 12345; the value is
        /// concatenated unquoted into the FT batch.
        /// </summary>
        public long RxNumber;

        public long PickUpStoreNo;

        public long PIN;

        public int OrderQty;

        /// <summary>
        /// Converted to a string before being written to PickupDate, so an all-blank field is
        /// stored as '0'.
        /// </summary>
        public int PickUpDate;

        public int PickUpTime;

        public string DeliveryMethod;

        public string PaymentMethod;

        /// <summary>
        /// Parsed after stripping, so '555-0100' arrives as 5550100.
        /// </summary>
        public long CallBackPhoneNo;

        /// <summary>
        /// String fields lose every space, not only padding, before assignment: 'CALL ME' arrives
        /// as 'CALLME'.
        /// </summary>
        public string Comment;

        public string AuthorizeAdditionalRefills;

        public long RecordStoreNo;

        public long UniqueOrderID;

        public string ReadyCallRequestInd;

        public string ReadyCallVia;

        public string ReadyCallDestination;

        public string ReadyCallCellularProvider;

        public string RxCallAutoNotifyProfileSetting;

        public string FaxRequestID;

        public string AuthorizegenericSubst;

        public string VoiceMailWaiting;

        public string FaxStatus;

        public string LanguageIndicator;

        public string Reserved;
    }

    /// <summary>
    /// Reply body for FT, filled from the second result set of the FT batch; Status is 'R' when no
    /// rx_process row matches and 'A' otherwise.
    /// </summary>
    public class FillReply
    {

        public long RxNumber;

        public string StoreNo;

        public string Status;

        public string Reserved;

    }

    /// <summary>
    /// Reply body for LT; OutgoingMessage pads each value to its configured width, sets the field
    /// by name, then logs the typed values column by column.
    /// </summary>
    public class LookUpReply
    {

        public string Status;

        public string RxNumber;

        public string ReassignRxNumber;

        public string RefillRemaining;

        /// <summary>
        /// Numeric fields are parsed back from padded text after trimming, so a blank value becomes
        /// 0 rather than null.
        /// </summary>
        public int QtyRemaining;

        public int ExpireDate;

        public int LastFillDate;

        public int LastFillDaySupply;

        public int LastFillQty;

        /// <summary>
        /// Keeps its decimal point, because SetClassProperty strips nothing before
        /// Convert.ToDecimal, unlike int and long fields.
        /// </summary>
        public decimal LastFillPrice;

        public int FirstFillQty;

        public int FirstFillDate;

        public int OriginalRefillsAuthorized;

        public string LastFillstatus;

        public string StatusInQueue;

        public string NoneSafetyCaps;

        public string ThirdPartyProvider1;

        public string ThirdPartyProvider2;

        public string Directions;

        public string SSN;

        public string CustomerName;

        public int CustomerBirthDate;

        public long CustomerPhone1;

        public long CustomerPhone2;

        public string CustomerStreetAddress;

        public string CustomerCity;

        public string CustomerState;

        public int CustomerZip;

        public string CustomerStoreChargeAcc;

        public string DrugName;

        public string DrugNDC;

        public int DrugSchedule;

        public string DrugManufacture;

        public int DrugQtyInHand;

        public string DrugSubstitutedForNDC;

        public string DoctorName;

        public long DoctorPhone;

        public long DoctorFaxNo;

        public string DoctorStreetAddress;

        public string DoctorCity;

        public string DoctorState;

        public int DoctorZip;

        public string CustomerEmail;

        public long CustomerCellNo;

        public string CustomerCellSVCProvider;

        public string CustomerGender;

        public string CustomerRxCallAutoNotifyProfileSetting;

        public int CustomerRxCallAutoNotifyProfileDate;

        public string DoctorPreferredContactMethod;

        public string RefillInQueue;

        public string DrugOfferGenericSub;

        public string DrugTransferAllowIndicator;

        public string DrugReserved;

    }

    /// <summary>
    /// Body of an LT request; its four numbers and Reserved are passed as quoted arguments to the
    /// stored procedure in GetRequest.
    /// </summary>
    public class LookupTrans
    {
        public long RxNumber;
        public long RecordStoreNo;
        public long PickUpStoreNo;
        public long PIN;
        public string Reserved;
    }

    /// <summary>
    /// GetRequest dispatches only LT and FT. A message whose code maps to one of these RxCall
    /// classes is still parsed into it by IncomingMessageToClass, and then answered with 'Invalid
    /// Message.'.
    /// </summary>
    public class RxCallCallTrans
    {

        public int StoreNumber;

        public string CallID;

        public string LanguageCode;

        public string Desination;

        public string CallType;

        public string CallVia;

        public int MSGIDForMKTCalls;

        public string NotifyHost;

        public int NotifyPort;

        public string Source;

        public int NumAttempt;

        public int RxCount;

        public int RxNumber;

        public string FirstName;

        public string LastName;

        public int DOB;

        public int DrugName;

        public int DrugNDC;

        public string RxSystemType;

        public string RxSystemHost;

        public int RxSystemPort;

        public string RxStatus;

        public string RxUserData;

        public string Reserved;

    }

    //Reply
    public class RxCallCallReply
    {
        public string Status;

        public string Reserved;
    }

    //Transaction
    public class RxCallCancelTrans
    {
        public string StoreNumber;

        public string CallID;

        public string Destination;

        public string CallType;

        public string CallVia;

        public string Reserved;
    }

    //Reply
    public class RxCallCancelReply
    {
        public string Status;

        public string Reserved;
    }

    // Transaction
    public class RxCallResultTrans
    {
        public int StoreNumber;

        public string CallId;

        public int CallCompleteTime;

        public int CallCompleteDate;

        public string CallResult;

        public string CallStatus;

        public string OptOutAllCalls;

        public string OptOutThisCallType;

        public string Reserved;
    }

    //Reply
    public class RxCallResultReply
    {
        public string Status;

        public string Reserved;
    }
}
