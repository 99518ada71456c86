-- A few prescriptions: 1000001 filled twice, 1000002 once
insert into rx_process (rxgroupid, FillDate, FillQty, DaySupply, FillPrice, FillStatus, ReassignRxNumber, ExpireDate, OriginalRefillsAuthorized,
  StatusInQueue, NoneSafetyCaps, ThirdPartyProvider1, ThirdPartyProvider2, Directions, SSN, CustomerName, CustomerBirthDate, CustomerPhone1,
  CustomerPhone2, CustomerStreetAddress, CustomerCity, CustomerState, CustomerZip, CustomerStoreChargeAcc, CustomerEmail, CustomerCellNo,
  CustomerCellSVCProvider, CustomerGender, CustomerRxCallAutoNotifyProfileSetting, CustomerRxCallAutoNotifyProfileDate, DrugName, DrugNDC,
  DrugSchedule, DrugManufacture, DrugQtyInHand, DrugSubstitutedForNDC, DrugOfferGenericSub, DrugTransferAllowIndicator, DrugReserved,
  DoctorName, DoctorPhone, DoctorFaxNo, DoctorStreetAddress, DoctorCity, DoctorState, DoctorZip, DoctorPreferredContactMethod) values
(1000001, '20261001', 30, 30, 12.50, 'F', '', '20271001', 3, 'N', 'Y', 'MEDPLAN', '', 'TAKE ONE TABLET BY MOUTH DAILY', '123456789',
  'JANE DOE', '19700315', '5550100001', '5550100002', '12 ELM STREET', 'SPRINGFIELD', 'IL', '62701', 'CH1001', 'jane@example.com',
  '5550100003', 'VERIZON', 'F', 'Y', '20261001', 'LISINOPRIL 10MG TAB', '00093711101', 0, 'TEVA', 500, '', 'Y', 'Y', '',
  'DR JOHN SMITH', '5550200001', '5550200002', '1 MAIN STREET', 'SPRINGFIELD', 'IL', '62702', 'F'),
(1000002, '20261120', 60, 30, 8.25, 'F', '', '20271120', 1, 'N', 'N', '', '', 'TAKE TWO CAPSULES DAILY', '987654321',
  'RICHARD ROE', '19651201', '5550300001', '', '9 OAK AVENUE', 'SPRINGFIELD', 'IL', '62703', '', '', '', '', 'M', 'N', '0',
  'AMOXICILLIN 500MG CAP', '00781261301', 0, 'SANDOZ', 200, '', 'Y', 'N', '',
  'DR ANN LEE', '5550400001', '', '5 PARK ROAD', 'SPRINGFIELD', 'IL', '62704', 'P')

update rx_process set parentRxID = recordid

insert into rx_process (rxgroupid, parentRxID, FillDate, FillQty, DaySupply, FillPrice, FillStatus) values
(1000001, 1, '20261101', 30, 30, 12.50, 'F')
