/*
 * Handles one inbound fixed-width IVR message end to end and returns the fixed-width reply.
 * GetRequest logs the raw text to get its row ID, splits off the 19-character header and reads the
 * two-character transaction code. IncomingMessageToClass then slices the body into a request
 * object using field widths stored in IVRTransClassField. For LT and FT, a SQL batch returns the
 * reply class row as its first result set and the reply values as its second. OutgoingMessage pads
 * these into fields, logs the reply and returns header plus body. Every database call uses the
 * connection field, which must be set first.
 */
namespace IVR
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    
    /// <summary>
    /// Holds no state besides connection; each method builds its own SQL text per call.
    /// </summary>
    public class TransactionFunction
    {
        #region UDL

        // The UDL connection string form the Code
        public string connection = "";

        #endregion

        #region functions

        /// <summary>
        /// Get  and process the request transaction
        /// </summary>
        /// <param name="ResponseMsg"></param>
        /// <returns></returns>
        public string GetRequest(string ResponseMsg)
        {
            // Stays "0" until the log insert returns an identity; the catch block uses this to
            // decide whether there is an incoming row to attach the error to.
            string ID = "0";
            string Command="";
            try
            {
                // The insert and SCOPE_IDENTITY run in one batch, so the ID belongs to this
                // insert; the raw text is logged before any parsing, so malformed input is still
                // recorded.
                DataTable insertResult = GARLADOR.BLL.DB.GetData("insert into IVRIncomingMessage (CreatedDate,IncomingMessage) values(getdate(), '" + SqlText(ResponseMsg) + "'); select SCOPE_IDENTITY() ID;", connection);

                // With no row back, the reply is logged against IncomingID '0' and 'Invalid
                // Message' without a period is returned.
                if (insertResult.Rows.Count > 0)
                {
                    ID = insertResult.Rows[0]["ID"].ToString();

                    //Get the Header Message
                    CommonTransHeader objresponseCommanHeader = new CommonTransHeader();
                   

                    // A message shorter than 19 characters makes Substring throw; the catch then
                    // logs the error against the already-known ID.
                    string objCommanResponseHeader = ResponseMsg.Substring(0, objresponseCommanHeader.TotalMsgLength);
                    ResponseMsg = ResponseMsg.Remove(0, objresponseCommanHeader.TotalMsgLength);

                    //Get the Transaction Message
                    string TType = objCommanResponseHeader.Substring((objresponseCommanHeader.MessageType_Size + objresponseCommanHeader.Version_Size), objresponseCommanHeader.TransactionType_Size);


                    //Get Header classname by its code
                    DataTable dtResponseHeader = GARLADOR.BLL.DB.GetData("Select recordID,ClassName,TotalSize from IVRTransactionClass where code='" + SqlText(TType) + "';", connection);
                    object ResponseClassObj = null;

                    //Convert Incomming message to specified class
                    IncomingMessageToClass(dtResponseHeader, out ResponseClassObj, ResponseMsg);

                    string RequestClassCode = "";
                    DataSet dtInsertOut = null;

                    //Chech Transaction Type
                    if (TType == "LT")
                    {
                        //Look up Request
                        LookupTrans objLookupTrans = (LookupTrans)ResponseClassObj;
                        RequestClassCode = "LR";
                        // OutgoingMessage later reads the procedure's first two result sets as the
                        // reply class row and the reply values.
                        Command = " exec rxp_IVR_LT '" + RequestClassCode + "','" + objLookupTrans.RxNumber + "','" + objLookupTrans.RecordStoreNo + "','" + objLookupTrans.PickUpStoreNo + "','" + objLookupTrans.PIN + "','" + SqlText(objLookupTrans.Reserved) + "','" + SqlText(TType) + "','" + ID + "'";

                    }
                    else if (TType == "FT")
                    {
                        //Fill Request
                        FillTrans objFillTrans = (FillTrans)ResponseClassObj;
                        RequestClassCode = "FR";
                        string PickUpDateForFill = System.Convert.ToString(objFillTrans.PickUpDate);
                        // Order matters. The first SELECT returns the FR class row (Tables[0]),
                        // the UPDATE copies the parsed request onto the logged row, and the IF
                        // block yields the values row (Tables[1]). With no rx_process row, Status
                        // is 'R' and Reserved 'Not Found'. Otherwise the newest rx_process row is
                        // recorded in Rx_RefillResponse, and Status comes back 'A' because @qtyrem
                        // is set to 'A' after the numeric check. The trailing SELECT is a third
                        // set that OutgoingMessage does not read.
                        Command = "Select recordID,ClassName,TotalSize from IVRTransactionClass where code='" + RequestClassCode + "';  update IVRIncomingMessage set MessageType='" + SqlText(TType) + "',RxNumber=" + objFillTrans.RxNumber + ",StoreID= " + objFillTrans.RecordStoreNo + ",PickupStoreID=" + objFillTrans.PickUpStoreNo + ", PIN=" + objFillTrans.PIN + ",Reserved= '" + SqlText(objFillTrans.Reserved) + "', OrderQty=" + objFillTrans.OrderQty + ",PickupDate='" + PickUpDateForFill + "',PickupTime=" + objFillTrans.PickUpTime + ",DeliveryMethod='" + SqlText(objFillTrans.DeliveryMethod) + "',PaymentMethod='" + SqlText(objFillTrans.PaymentMethod) + "',CallBackPhoneNo=" + objFillTrans.CallBackPhoneNo + ",Comment='" + SqlText(objFillTrans.Comment) + "',AuthorizeAdditionalRefills='" + SqlText(objFillTrans.AuthorizeAdditionalRefills) + "',UniqueID='" + objFillTrans.UniqueOrderID + "',ReadyCallRequestInd='" + SqlText(objFillTrans.ReadyCallRequestInd) + "',ReadyCallVia='" + SqlText(objFillTrans.ReadyCallVia) + "',ReadyCallDestination='" + SqlText(objFillTrans.ReadyCallDestination) + "' ,ReadyCallCellularProvider='" + SqlText(objFillTrans.ReadyCallCellularProvider) + "',RxCallAutoNotfyProfileSetting='" + SqlText(objFillTrans.RxCallAutoNotifyProfileSetting) + "',FaxRequestID='" + SqlText(objFillTrans.FaxRequestID) + "',AuthorizegenericSubst='" + SqlText(objFillTrans.AuthorizegenericSubst) + "',VoiceMailWaiting='" + SqlText(objFillTrans.VoiceMailWaiting) + "',FaxStatus='" + SqlText(objFillTrans.FaxStatus) + "',LanguageIndicator='" + SqlText(objFillTrans.LanguageIndicator) + "' where recordid = " + ID + @";
if((Select count(0)from rx_process p where rxgroupid=" + objFillTrans.RxNumber + @")=0)
begin 
Select '" + objFillTrans.RxNumber + "' RxNumber,'" + objFillTrans.RecordStoreNo + @"'  StoreNo,'R' Status,'Not Found' Reserved ;
end 
else
begin 
declare @qtyrem varchar(10) 
declare @Rxid bigint
Select top 1 @Rxid = p.recordid,@qtyrem  =  dbo.getQtyRem(p.parentRxID)  from rx_process p where rxgroupid=" + objFillTrans.RxNumber + @" 
order by p.recordid desc; 
if isnumeric(@qtyrem) = 0 set @qtyrem = '0'  
set @qtyrem = 'A'
insert into Rx_RefillResponse (REFID,Sourcetype,CreatedDate,IsRead
 ,IsAccepted,RefRxID) values('" + ID + @"',3,getdate() ,0,'True',@Rxid )
  select '" + objFillTrans.RxNumber + "' RxNumber,'" + objFillTrans.RecordStoreNo + @"'  StoreNo, 
 @qtyrem Status,'Successfully' Reserved, 
 @Rxid RxID
end 
Select '"+ objFillTrans.RxNumber + "';";

                    }
                    else
                    {
                        // Unknown codes are logged and answered with 'Invalid Message.', which
                        // ends with a period unlike the empty-insert reply below.
                        Command = " insert into IVROutgoingMessage ( IncomingID,CreatedDate,OutgoingMessage) values('" + ID + "',getdate(), 'Invalid Message.');";
                        GARLADOR.BLL.DB.GetData(Command, connection);
                        return "Invalid Message.";
                    }
                    // GetDataSet is needed because OutgoingMessage reads two result sets from one
                    // batch; with fewer than two, Tables[1] throws into the catch.
                    dtInsertOut = GARLADOR.BLL.DB.GetDataSet(Command, connection);
                    // RequestClassCode is both the code swapped into the header and the ClassType
                    // that selects how the reply is logged. Null is passed for the reply object
                    // because OutgoingMessage creates it.
                    return OutgoingMessage(null, dtInsertOut.Tables[0], dtInsertOut.Tables[1], RequestClassCode, TType, objCommanResponseHeader, true, RequestClassCode, ID);
                }
                else
                {
                    Command = " insert into IVROutgoingMessage ( IncomingID,CreatedDate,OutgoingMessage) values('" + ID + "',getdate(), 'Invalid Message');";
                    GARLADOR.BLL.DB.GetData(Command, connection);
                    return "Invalid Message";
                }
            }
            catch (Exception ex)
            {
                // Error rows are written only when the incoming row exists; quotes in the
                // exception text are doubled to keep the literal intact.
                if (ID != "0")
                {
                    Command = " insert into IVROutgoingMessage ( IncomingID,CreatedDate,OutgoingMessage) values('" + ID + "',getdate(), 'Error:" + ex.Message.Replace("'", "''") + "');";
                    GARLADOR.BLL.DB.GetData(Command, connection);
                }
                
                // The caller never sees the exception text, only this fixed reply.
                return "Error:Invalid Message";
            }
        }

        /// <summary>
        /// Inconming message Converted to Class also it set the proporty in its class
        /// </summary>
        /// <param name="dtResponseHeader"></param>
        /// <param name="ResponseClassActivate"></param>
        /// <param name="ResponseMsg"></param>
        public void IncomingMessageToClass(DataTable dtResponseHeader, out object ResponseClassActivate, string ResponseMsg)
        {
            // Defaults to an empty string, not null, so the out value is non-null even when the
            // code has no class row.
            ResponseClassActivate = "";
            if (dtResponseHeader.Rows.Count > 0)
            {
                //Get header class name form the master of Message Header
                ResponseClassActivate = GetClassobjectByName(dtResponseHeader.Rows[0]["ClassName"].ToString());

                //Get fields of Header class by its RecordId from Transaction Header master
                DataTable dtResponseHeaderField = GARLADOR.BLL.DB.GetData("Select RecordID, FieldName, FieldSize from IVRTransClassField where TransClassID= " + dtResponseHeader.Rows[0]["RecordID"].ToString() + " ;", connection);
                if (dtResponseHeaderField.Rows.Count > 0)
                {
                    foreach (DataRow objdrResponseHeaderField in dtResponseHeaderField.Rows)
                    {
                        string SubStringResponse = "";
                        // A field wider than what remains is skipped and nothing is consumed, so a
                        // later, narrower field reads from the same position; trailing fields of a
                        // short message keep their defaults.
                        if (!(System.Convert.ToInt32(objdrResponseHeaderField["FieldSize"].ToString()) > ResponseMsg.Length))
                        {
                            SubStringResponse = ResponseMsg.Substring(0, System.Convert.ToInt32(objdrResponseHeaderField["FieldSize"].ToString()));
                            // Every space is removed before assignment. Width 12 over
                            // '000000012345ABC' gives RxNumber 12345 and leaves 'ABC' for the next
                            // field.
                            SetClassProperty(ResponseClassActivate, objdrResponseHeaderField["FieldName"].ToString(), SubStringResponse.Replace(" ", ""));
                            ResponseMsg = ResponseMsg.Remove(0, System.Convert.ToInt32(objdrResponseHeaderField["FieldSize"].ToString()));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// convert class to string Outgoing Message
        /// </summary>
        /// <param name="RequestClassActivate"></param>
        /// <param name="dtHeaderTableForResponse"></param>
        /// <param name="RequestClassCode"></param>
        /// <param name="TransType"></param>
        /// <returns></returns>
        public string OutgoingMessage(object RequestClassActivate, DataTable dtHeaderTableForResponse, DataTable dtResponseClassFieldTable, string RequestClassCode, string TransType, string ResponseMsgHeader, bool IsMsgHeaderRetrun, string ClassType, string InsertedRecordID)
        {
            try
            {
                // Outgoing Message Header
                if (dtHeaderTableForResponse.Rows.Count > 0)
                {
                    // The passed-in object is ignored and replaced by a fresh instance of the
                    // class named in the first descriptor row.
                    RequestClassActivate = GetClassobjectByName(dtHeaderTableForResponse.Rows[0]["ClassName"].ToString());

                    DataTable dtHeaderTableforfields = GARLADOR.BLL.DB.GetData("Select RecordID, FieldName, FieldSize from IVRTransClassField where TransClassID = " + dtHeaderTableForResponse.Rows[0]["RecordID"].ToString() + " ;", connection);
                    if (dtHeaderTableforfields.Rows.Count > 0)
                    {
                        string CurrResult = "";
                        string RResult = "";
                        foreach (DataRow dtRow in dtHeaderTableforfields.Rows)
                        {
                            // Each configured field takes the same-named column from the first
                            // values row, padded or cut to its width. A missing column throws, and
                            // the method returns the error reply. A DBNull value becomes blank
                            // padding through ToString.
                            RResult = GetFullStringWithWhiteSpace(dtResponseClassFieldTable.Rows[0][dtRow["FieldName"].ToString()].ToString(), System.Convert.ToInt32(dtRow["FieldSize"].ToString()));
                            // The padded text is also parsed into the typed field that the log
                            // insert reads; numeric fields are trimmed first, so the padding does
                            // not break parsing.
                            SetClassProperty(RequestClassActivate, dtRow["FieldName"].ToString(), RResult);
                            CurrResult += RResult;
                        }
                        //Get Response Header By class
                        ResponseMsgHeader = ResponseMsgHeader.Replace("R0400" + TransType, "R0400" + RequestClassCode) + CurrResult;

                        string sqlStr ="";
                        // Only LR and FR replies get a detailed log row. Typed values fill the
                        // columns, and OutgoingMessage stores the full reply string.
                        if (ClassType == "LR") {

                            LookUpReply RequestObj = (LookUpReply)RequestClassActivate;

                            // Int dates are turned into strings so they are logged as quoted text,
                            // with a blank source value appearing as '0'.
                            string CustomerRxCallAutoNotifyProfileDateDateNull = System.Convert.ToString(RequestObj.CustomerRxCallAutoNotifyProfileDate );
                            string ExpireDateNull = System.Convert.ToString(RequestObj.ExpireDate);
                            string LastFillDateNull = System.Convert.ToString(RequestObj.LastFillDate);
                            string FirstFillDateNull = System.Convert.ToString(RequestObj.FirstFillDate );

                            // The value list must stay in the same order as the column list;
                            // quantity fields are unquoted while text fields go through SqlText.
                            sqlStr = @"insert into IVROutgoingMessage ( IncomingID,MessageType,Status,RxNumber,ReassingRXNumber,RefillRemaining,QuantityRemaining,ExpirationDate,LastFillDate,LastFillDaySupply,LastFillQuantity,LastFillPrice,FirstFillQuantity,FirstFillDate,OriginalRefillsAuthorized,LastFillStatus,StatusInQueue,NonSafetyCap,ThirdPartyProvider1,ThirdPartyProvider2,Direction,SSN,CustomerName,CustomerBirthDate,CustomerPhone1,CustomerPhone2,CustomerStreetAddress,CustomerCity,CustomerState,CustomerZip,CustomerStoreChargeAccount,CustomerEmail,CustomerCell,CustomerCellSVCProvider,CustomerGender,CustomerRxCallAutoNotifyProfileSetting,CustomerRxCallAutoNotifyProfileDate,DrugName,DrugNDC,DrugSchedule,DrugManufacture,DrugQtyOnHand,DrugSubstitutedForNDC,DrugOfferGenericSubstitution,DrugTranferAllowedIndicator,DoctorName,DoctorPhone,DoctorFaxNumber,DoctorStreetAddress,DoctorCity,DoctorState,DoctorZip,DoctorPreferredContactMethod,RefillInQueue,Reserved,CreatedDate,OutgoingMessage)  values("+ InsertedRecordID + @",'"+
ClassType +@"','"+
SqlText(RequestObj.Status) +@"','"+
SqlText(RequestObj.RxNumber) +@"','"+
SqlText(RequestObj.ReassignRxNumber) +@"','"+
SqlText(RequestObj.RefillRemaining) +@"',"+
RequestObj.QtyRemaining +@",'"+
ExpireDateNull +@"' ,'"+
LastFillDateNull +"' ,"+ 
RequestObj.LastFillDaySupply +
"," +RequestObj.LastFillQty+ 
$",{RequestObj.LastFillPrice},{RequestObj.FirstFillQty}" +
",'" +FirstFillDateNull+ "'," +
RequestObj.OriginalRefillsAuthorized +",'"+
SqlText(RequestObj.LastFillstatus) +"','"+
SqlText(RequestObj.StatusInQueue) +"','"+
SqlText(RequestObj.NoneSafetyCaps) +"','"+
SqlText(RequestObj.ThirdPartyProvider1) +"','"+
SqlText(RequestObj.ThirdPartyProvider2) +"','"+
SqlText(RequestObj.Directions) +"','"+
SqlText(RequestObj.SSN) +"','"+
SqlText(RequestObj.CustomerName) +"','"+
RequestObj.CustomerBirthDate +"','"+
RequestObj.CustomerPhone1 +"','"+
RequestObj.CustomerPhone2 +"','"+
SqlText(RequestObj.CustomerStreetAddress) +"' ,'"+
SqlText(RequestObj.CustomerCity) +"' ,'"+
SqlText(RequestObj.CustomerState) +"','"+
RequestObj.CustomerZip +"','"+
SqlText(RequestObj.CustomerStoreChargeAcc) +"','"+
SqlText(RequestObj.CustomerEmail) +"','"+
RequestObj.CustomerCellNo +"','"+
SqlText(RequestObj.CustomerCellSVCProvider) +"','"+
SqlText(RequestObj.CustomerGender) +"','"+
SqlText(RequestObj.CustomerRxCallAutoNotifyProfileSetting) +"','"+
CustomerRxCallAutoNotifyProfileDateDateNull +"','"+
SqlText(RequestObj.DrugName)  +"','"+
SqlText(RequestObj.DrugNDC) +"',"+
RequestObj.DrugSchedule +",'"+
SqlText(RequestObj.DrugManufacture) +"',"+
RequestObj.DrugQtyInHand +",'"+
SqlText(RequestObj.DrugSubstitutedForNDC)  +"','"+
SqlText(RequestObj.DrugOfferGenericSub) +"','"+
SqlText(RequestObj.DrugTransferAllowIndicator) +"','"+
SqlText(RequestObj.DoctorName)  +"' ,'"+
RequestObj.DoctorPhone +"' ,'"+
RequestObj.DoctorFaxNo +"','"+
SqlText(RequestObj.DoctorStreetAddress)  +"','"+
SqlText(RequestObj.DoctorCity)  +"','"+
SqlText(RequestObj.DoctorState) +"',"+
RequestObj.DoctorZip+",'"+
SqlText(RequestObj.DoctorPreferredContactMethod) +
"'," +RequestObj.RefillInQueue  +",'"+
SqlText(RequestObj.DrugReserved) +"',getDate(), '"+
SqlText(ResponseMsgHeader) +@"');";

                        }
                        else if (ClassType == "FR") {

                             FillReply RequestObj = (FillReply)RequestClassActivate;

                            // Store# is logged from StoreNo; RxNumber is the long parsed back from
                            // the padded reply.
                            sqlStr = @" insert into IVROutgoingMessage ( IncomingID,MessageType,RxNumber,Status,Store#,Reserved,CreatedDate,OutgoingMessage)  values("+ InsertedRecordID +@",'"+ClassType+ @"','"+RequestObj.RxNumber+ @"','"+SqlText(RequestObj.Status)+ @"','"+SqlText(RequestObj.StoreNo)+ @"','"+SqlText(RequestObj.Reserved)+ @"',getdate(), '"+ SqlText(ResponseMsgHeader) +@"');";
                        }

                        GARLADOR.BLL.DB.GetData(sqlStr, connection);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here go to the error log, not IVROutgoingMessage, so a failed reply
                // leaves no outgoing row for the incoming ID.
                GARLADOR.DAL.Errorlog.WriteError("IVR.Transaction", "OutgoingMessage", ex.Message, ex, GlobalData.GlobalVariables.IsTesting, GlobalData.GlobalVariables.PharmacyName, GlobalData.GlobalVariables.ApplicationFolderName + " -  "
                 + GlobalData.GlobalVariables.ApplicationVersion + " -  " + GlobalData.GlobalVariables.ComputerName);

                // GetRequest returns this string directly as the reply.
                return "Error occured in Response";
            }
            // When the descriptor table is empty, this returns the request header as passed in.
            return (IsMsgHeaderRetrun == true) ? ResponseMsgHeader : "";
        }

        /// <summary>
        /// Gets the class name
        /// </summary>
        /// <param name="ClassName"></param>
        /// <returns></returns>
        public object GetClassobjectByName(string ClassName)
        {
            // A blank name yields null, and a later SetClassProperty call then throws on GetType.
            if (ClassName.Trim() == "") return null;
            // Type.GetType with a namespace-qualified name searches only the calling assembly and
            // mscorlib. An unknown name gives null, and CreateInstance then throws
            // ArgumentNullException.
            Type type = Type.GetType("IVR." + ClassName);
            return Activator.CreateInstance(type);
        }
        
        /// <summary>
        /// Set the class perporty by its name of both Outgoing and Incoming
        /// </summary>
        /// <param name="MyClsObj"></param>
        /// <param name="PropertyName"></param>
        /// <param name="pValue"></param>
        /// <returns></returns>
        public object SetClassProperty(object MyClsObj, string PropertyName, string pValue)
        {
            System.Reflection.FieldInfo[] objFieldInfo = MyClsObj.GetType().GetFields();
            foreach (System.Reflection.FieldInfo fi in objFieldInfo)
            {
                string ActualName = fi.Name.Trim();
                // Names are compared case-insensitively; a name with no matching public field
                // changes nothing and raises no error.
                if (PropertyName.ToUpper() == ActualName.ToUpper())
                {
                    // Dots, dashes and slashes are stripped before int and long parsing, so
                    // '555-0100' becomes 5550100 and '12.50' becomes 1250. Letters throw
                    // FormatException, and too many digits for an int throw OverflowException.
                    if (fi.FieldType.ToString() == "System.Int32") fi.SetValue(MyClsObj, ((pValue.Trim() == "") ? 0 : System.Convert.ToInt32(pValue.Trim().Replace(".", "").Replace("-", "").Replace("/", ""))));
                    else if (fi.FieldType.ToString() == "System.Int64") fi.SetValue(MyClsObj, ((pValue.Trim() == "") ? 0L : System.Convert.ToInt64(pValue.Trim().Replace(".", "").Replace("-", "").Replace("/", ""))));
                    else if (fi.FieldType.ToString() == "System.Decimal") fi.SetValue(MyClsObj, ((pValue.Trim() == "") ? 0m : System.Convert.ToDecimal(pValue.Trim())));
                    else fi.SetValue(MyClsObj, pValue);
                }
            }
            return MyClsObj;
        }

        /// <summary>
        /// Replicate the string with white spase by there length
        /// </summary>
        /// <param name="value"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public string GetFullStringWithWhiteSpace(string value, int size)
        {
            // Pads on the right or truncates to exactly size characters: ('AB', 4) gives 'AB  '
            // and ('ABCDEF', 4) gives 'ABCD'.
            if (value.Length < size)
            {
                while (value.Length < size) {
                    value = value + " ";
                }
                return value;
            }
            else if (value.Length > size)
            {
                return value.Remove(size, (value.Length - size));
            }
            else return value;
        }

        /// <summary>
        /// Doubles the single quotes of a value placed inside a SQL string literal
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SqlText(string value)
        {
            // Null becomes empty text, so concatenated SQL never gains the word null, and single
            // quotes are doubled so "it's" stays one literal as 'it''s'.
            return (value == null) ? "" : value.Replace("'", "''");
        }

        #endregion
    }
}
