-- The IVR database: the messages that come and go, their fixed-width layout, and the prescriptions that they ask about
create table IVRIncomingMessage (RecordID int identity(1,1) primary key, CreatedDate datetime, IncomingMessage varchar(4000),
  MessageType varchar(2), RxNumber bigint, StoreID bigint, PickupStoreID bigint, PIN bigint, Reserved varchar(20), OrderQty int,
  PickupDate varchar(8), PickupTime int, DeliveryMethod varchar(1), PaymentMethod varchar(1), CallBackPhoneNo bigint, Comment varchar(40),
  AuthorizeAdditionalRefills varchar(1), UniqueID varchar(10), ReadyCallRequestInd varchar(1), ReadyCallVia varchar(1),
  ReadyCallDestination varchar(30), ReadyCallCellularProvider varchar(10), RxCallAutoNotfyProfileSetting varchar(1), FaxRequestID varchar(10),
  AuthorizegenericSubst varchar(1), VoiceMailWaiting varchar(1), FaxStatus varchar(1), LanguageIndicator varchar(1))

create table IVROutgoingMessage (RecordID int identity(1,1) primary key, IncomingID int, CreatedDate datetime, OutgoingMessage varchar(4000),
  MessageType varchar(2), Status varchar(1), RxNumber varchar(10), ReassingRXNumber varchar(10), RefillRemaining varchar(2),
  QuantityRemaining int, ExpirationDate varchar(8), LastFillDate varchar(8), LastFillDaySupply int, LastFillQuantity int,
  LastFillPrice decimal(9,2), FirstFillQuantity int, FirstFillDate varchar(8), OriginalRefillsAuthorized int, LastFillStatus varchar(1),
  StatusInQueue varchar(1), NonSafetyCap varchar(1), ThirdPartyProvider1 varchar(10), ThirdPartyProvider2 varchar(10), Direction varchar(60),
  SSN varchar(9), CustomerName varchar(30), CustomerBirthDate varchar(8), CustomerPhone1 varchar(10), CustomerPhone2 varchar(10),
  CustomerStreetAddress varchar(30), CustomerCity varchar(20), CustomerState varchar(2), CustomerZip varchar(5),
  CustomerStoreChargeAccount varchar(10), CustomerEmail varchar(40), CustomerCell varchar(10), CustomerCellSVCProvider varchar(10),
  CustomerGender varchar(1), CustomerRxCallAutoNotifyProfileSetting varchar(1), CustomerRxCallAutoNotifyProfileDate varchar(8),
  DrugName varchar(30), DrugNDC varchar(11), DrugSchedule int, DrugManufacture varchar(20), DrugQtyOnHand int, DrugSubstitutedForNDC varchar(11),
  DrugOfferGenericSubstitution varchar(1), DrugTranferAllowedIndicator varchar(1), DoctorName varchar(30), DoctorPhone varchar(10),
  DoctorFaxNumber varchar(10), DoctorStreetAddress varchar(30), DoctorCity varchar(20), DoctorState varchar(2), DoctorZip int,
  DoctorPreferredContactMethod varchar(1), RefillInQueue int, Reserved varchar(20), Store# varchar(5))

create table IVRTransactionClass (RecordID int identity(1,1) primary key, Code varchar(2), ClassName varchar(50), TotalSize int)

create table IVRTransClassField (RecordID int identity(1,1) primary key, TransClassID int, FieldName varchar(50), FieldSize int)

-- One row a fill of a prescription; the first fill (parentRxID = its own recordid) holds the prescription's data
create table rx_process (recordid int identity(1,1) primary key, rxgroupid bigint, parentRxID int,
  FillDate varchar(8), FillQty int, DaySupply int, FillPrice decimal(9,2), FillStatus varchar(1),
  ReassignRxNumber varchar(10), ExpireDate varchar(8), OriginalRefillsAuthorized int, StatusInQueue varchar(1), NoneSafetyCaps varchar(1),
  ThirdPartyProvider1 varchar(10), ThirdPartyProvider2 varchar(10), Directions varchar(60), SSN varchar(9), CustomerName varchar(30),
  CustomerBirthDate varchar(8), CustomerPhone1 varchar(10), CustomerPhone2 varchar(10), CustomerStreetAddress varchar(30),
  CustomerCity varchar(20), CustomerState varchar(2), CustomerZip varchar(5), CustomerStoreChargeAcc varchar(10), CustomerEmail varchar(40),
  CustomerCellNo varchar(10), CustomerCellSVCProvider varchar(10), CustomerGender varchar(1), CustomerRxCallAutoNotifyProfileSetting varchar(1),
  CustomerRxCallAutoNotifyProfileDate varchar(8), DrugName varchar(30), DrugNDC varchar(11), DrugSchedule int, DrugManufacture varchar(20),
  DrugQtyInHand int, DrugSubstitutedForNDC varchar(11), DrugOfferGenericSub varchar(1), DrugTransferAllowIndicator varchar(1),
  DrugReserved varchar(20), DoctorName varchar(30), DoctorPhone varchar(10), DoctorFaxNo varchar(10), DoctorStreetAddress varchar(30),
  DoctorCity varchar(20), DoctorState varchar(2), DoctorZip varchar(5), DoctorPreferredContactMethod varchar(1))

create table Rx_RefillResponse (RecordID int identity(1,1) primary key, REFID int, Sourcetype int, CreatedDate datetime, IsRead bit,
  IsAccepted bit, RefRxID int)
GO

-- The message layout: each class, and its fields in message order
insert into IVRTransactionClass (Code, ClassName, TotalSize) values
('LT', 'LookupTrans', 44),
('FT', 'FillTrans', 181),
('LR', 'LookUpReply', 572),
('FR', 'FillReply', 36)

insert into IVRTransClassField (TransClassID, FieldName, FieldSize) values
-- LookupTrans
(1, 'RxNumber', 10), (1, 'RecordStoreNo', 5), (1, 'PickUpStoreNo', 5), (1, 'PIN', 4), (1, 'Reserved', 20),
-- FillTrans
(2, 'RxNumber', 10), (2, 'PickUpStoreNo', 5), (2, 'PIN', 4), (2, 'OrderQty', 5), (2, 'PickUpDate', 8), (2, 'PickUpTime', 4),
  (2, 'DeliveryMethod', 1), (2, 'PaymentMethod', 1), (2, 'CallBackPhoneNo', 10), (2, 'Comment', 40), (2, 'AuthorizeAdditionalRefills', 1),
  (2, 'RecordStoreNo', 5), (2, 'UniqueOrderID', 10), (2, 'ReadyCallRequestInd', 1), (2, 'ReadyCallVia', 1), (2, 'ReadyCallDestination', 30),
  (2, 'ReadyCallCellularProvider', 10), (2, 'RxCallAutoNotifyProfileSetting', 1), (2, 'FaxRequestID', 10), (2, 'AuthorizegenericSubst', 1),
  (2, 'VoiceMailWaiting', 1), (2, 'FaxStatus', 1), (2, 'LanguageIndicator', 1), (2, 'Reserved', 20),
-- LookUpReply
(3, 'Status', 1), (3, 'RxNumber', 10), (3, 'ReassignRxNumber', 10), (3, 'RefillRemaining', 2), (3, 'QtyRemaining', 5), (3, 'ExpireDate', 8),
  (3, 'LastFillDate', 8), (3, 'LastFillDaySupply', 3), (3, 'LastFillQty', 5), (3, 'LastFillPrice', 8), (3, 'FirstFillQty', 5),
  (3, 'FirstFillDate', 8), (3, 'OriginalRefillsAuthorized', 2), (3, 'LastFillstatus', 1), (3, 'StatusInQueue', 1), (3, 'NoneSafetyCaps', 1),
  (3, 'ThirdPartyProvider1', 10), (3, 'ThirdPartyProvider2', 10), (3, 'Directions', 60), (3, 'SSN', 9), (3, 'CustomerName', 30),
  (3, 'CustomerBirthDate', 8), (3, 'CustomerPhone1', 10), (3, 'CustomerPhone2', 10), (3, 'CustomerStreetAddress', 30), (3, 'CustomerCity', 20),
  (3, 'CustomerState', 2), (3, 'CustomerZip', 5), (3, 'CustomerStoreChargeAcc', 10), (3, 'DrugName', 30), (3, 'DrugNDC', 11),
  (3, 'DrugSchedule', 1), (3, 'DrugManufacture', 20), (3, 'DrugQtyInHand', 5), (3, 'DrugSubstitutedForNDC', 11), (3, 'DoctorName', 30),
  (3, 'DoctorPhone', 10), (3, 'DoctorFaxNo', 10), (3, 'DoctorStreetAddress', 30), (3, 'DoctorCity', 20), (3, 'DoctorState', 2),
  (3, 'DoctorZip', 5), (3, 'CustomerEmail', 40), (3, 'CustomerCellNo', 10), (3, 'CustomerCellSVCProvider', 10), (3, 'CustomerGender', 1),
  (3, 'CustomerRxCallAutoNotifyProfileSetting', 1), (3, 'CustomerRxCallAutoNotifyProfileDate', 8), (3, 'DoctorPreferredContactMethod', 1),
  (3, 'RefillInQueue', 2), (3, 'DrugOfferGenericSub', 1), (3, 'DrugTransferAllowIndicator', 1), (3, 'DrugReserved', 20),
-- FillReply
(4, 'RxNumber', 10), (4, 'StoreNo', 5), (4, 'Status', 1), (4, 'Reserved', 20)
GO

-- The quantity that a prescription still allows: its first fill's quantity for each fill authorized, less what all its fills took
create function dbo.getQtyRem(@ParentRxID bigint) returns varchar(10) as
begin
  return (select f.FillQty * (f.OriginalRefillsAuthorized + 1) - (select sum(p.FillQty) from rx_process p where p.parentRxID = f.recordid)
    from rx_process f where f.recordid = @ParentRxID)
end
GO

-- Look-up: records the request, then returns the reply's class and one row with a column for each field of the reply,
-- Status A and the latest fill where rxgroupid is the Rx number, else Status R
create procedure rxp_IVR_LT @ReplyCode varchar(2), @RxNumber bigint, @RecordStoreNo bigint, @PickUpStoreNo bigint, @PIN bigint,
  @Reserved varchar(20), @TransType varchar(2), @IncomingID int
as
update IVRIncomingMessage set MessageType = @TransType, RxNumber = @RxNumber, StoreID = @RecordStoreNo, PickupStoreID = @PickUpStoreNo,
  PIN = @PIN, Reserved = @Reserved where RecordID = @IncomingID
select RecordID, ClassName, TotalSize from IVRTransactionClass where Code = @ReplyCode
select case when p.recordid is null then 'R' else 'A' end Status, r.RxNumber,
  f.OriginalRefillsAuthorized + 1 - (select count(0) from rx_process c where c.parentRxID = p.parentRxID) RefillRemaining,
  dbo.getQtyRem(p.parentRxID) QtyRemaining, p.FillDate LastFillDate, p.DaySupply LastFillDaySupply, p.FillQty LastFillQty,
  p.FillPrice LastFillPrice, p.FillStatus LastFillstatus, f.FillQty FirstFillQty, f.FillDate FirstFillDate,
  (select count(0) from Rx_RefillResponse q where q.RefRxID = p.recordid and q.IsRead = 0) RefillInQueue, f.*
from (select @RxNumber RxNumber) r
  left join rx_process p on p.recordid = (select max(recordid) from rx_process where rxgroupid = @RxNumber)
  left join rx_process f on f.recordid = p.parentRxID
GO
