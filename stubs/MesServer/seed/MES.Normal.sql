-- MES server stand-in: seed of the data set "normal" database MES.Normal, made fresh at each start.
-- $(HOSTNAME) is replaced by this machine's host name: the station a station program logs in from.
CREATE TABLE tb_MyUser(Account TEXT PRIMARY KEY, Password TEXT, UserName TEXT);
-- passwords as CEncoder encodes them: admin / 123456
INSERT INTO tb_MyUser VALUES('admin', 'MTIzNDU2', 'Administrator');

CREATE TABLE tb_SO(sono TEXT PRIMARY KEY, SoType TEXT, SoStatus TEXT, Customer TEXT, Remark TEXT);
INSERT INTO tb_SO VALUES('SO2026001', '130001', '120002', 'Evlazo', 'blue, 64GB');
INSERT INTO tb_SO VALUES('SO2026002', '130001', '120002', 'Evlazo', '');
INSERT INTO tb_SO VALUES('SO2026003', '130001', '120003', 'Evlazo', 'closed');

CREATE TABLE tb_MO(mono TEXT PRIMARY KEY, sono TEXT, MoType TEXT, MoStatus TEXT, RoutingID TEXT, ProductModel TEXT, Qty INTEGER);
INSERT INTO tb_MO VALUES('MO2026001', 'SO2026001', '130001', '120002', 'RT_Normal', 'X1, blue', 100);
INSERT INTO tb_MO VALUES('MO2026002', 'SO2026002', '130001', '120002', 'RT_Normal', 'X2', 50);
INSERT INTO tb_MO VALUES('MO2026003', 'SO2026003', '130001', '120003', 'RT_Normal', 'X3', 10);

-- the order of the operations of a routing
CREATE TABLE tb_Routing(RoutingID TEXT, Seq INTEGER, OperationID TEXT);
INSERT INTO tb_Routing VALUES('RT_Normal', 1, '004');
INSERT INTO tb_Routing VALUES('RT_Normal', 2, '010');
INSERT INTO tb_Routing VALUES('RT_Normal', 3, '011');
INSERT INTO tb_Routing VALUES('RT_Normal', 4, '019');

-- stations (working units) and their operation
CREATE TABLE tb_WorkingUnit(WorkingUnitName TEXT PRIMARY KEY, OperationID TEXT);
INSERT INTO tb_WorkingUnit VALUES('$(HOSTNAME)', '004');
INSERT INTO tb_WorkingUnit VALUES('MB-TEST-02', '004');
INSERT INTO tb_WorkingUnit VALUES('PK-WEIGHT-01', '019');

CREATE TABLE tb_Lot(LotSN TEXT PRIMARY KEY, MONO TEXT, IMEI_M TEXT, IMEI_S TEXT, SN TEXT, MAC TEXT, BT TEXT, SpecialSN TEXT,
    OTPpwd TEXT, CurrentOperation TEXT, State TEXT, CartonNo TEXT, SoftWareVarEvlazo TEXT, SoftWareVarCustomer TEXT,
    Remark TEXT, UnlockCode TEXT, ImeiInfo TEXT, UserIdLast TEXT, ShiftID TEXT, LastTime TEXT);
INSERT INTO tb_Lot(LotSN, MONO, IMEI_M, IMEI_S, SN, MAC, BT, SpecialSN, OTPpwd, CurrentOperation, State, CartonNo) VALUES
    ('PCB0001', 'MO2026001', '860001000000011', '860001000000012', 'SN0001', '00:1A:2B:00:00:01', 'BT0001', 'SP0001', 'OTP0001', '004', 'running', 'CT0001'),
    ('PCB0002', 'MO2026001', '860001000000021', '860001000000022', 'SN0002', '00:1A:2B:00:00:02', 'BT0002', 'SP0002', 'OTP0002', '004', 'running', 'CT0001'),
    ('PCB0003', 'MO2026001', '860001000000031', '860001000000032', 'SN0003', '00:1A:2B:00:00:03', 'BT0003', 'SP0003', 'OTP0003', '004', 'running', 'CT0001'),
    ('PCB0004', 'MO2026001', '860001000000041', '860001000000042', 'SN0004', '00:1A:2B:00:00:04', 'BT0004', 'SP0004', 'OTP0004', '004', 'running', NULL),
    ('PCB0005', 'MO2026001', '860001000000051', '860001000000052', 'SN0005', '00:1A:2B:00:00:05', 'BT0005', 'SP0005', 'OTP0005', '004', 'running', NULL),
    ('PCB0006', 'MO2026001', '860001000000061', '860001000000062', 'SN0006', '00:1A:2B:00:00:06', 'BT0006', 'SP0006', 'OTP0006', '004', 'running', NULL),
    ('PCB0007', 'MO2026001', '860001000000071', '860001000000072', 'SN0007', '00:1A:2B:00:00:07', 'BT0007', 'SP0007', 'OTP0007', '010', 'running', NULL),
    ('PCB0008', 'MO2026002', '860001000000081', '860001000000082', 'SN0008', '00:1A:2B:00:00:08', 'BT0008', 'SP0008', 'OTP0008', '011', 'finished', NULL),
    ('PCB0009', 'MO2026002', '860001000000091', '860001000000092', 'SN0009', '00:1A:2B:00:00:09', 'BT0009', 'SP0009', 'OTP0009', '004', 'repairing', NULL),
    ('PCB0010', 'MO2026003', '860001000000101', '860001000000102', 'SN0010', '00:1A:2B:00:00:10', 'BT0010', 'SP0010', 'OTP0010', '004', 'running', NULL);

CREATE TABLE tb_LotHistory(LotSN TEXT, OperationID TEXT, WorkingUnitName TEXT, UserID TEXT, ShiftID TEXT, Kind TEXT, PassTime TEXT);

CREATE TABLE carton(carton TEXT PRIMARY KEY, MONO TEXT, CurrentOperation TEXT, CartonWeight REAL, NW TEXT, UserIdLast TEXT, ShiftID TEXT);
INSERT INTO carton(carton, MONO, CurrentOperation, NW) VALUES('CT0001', 'MO2026001', '019', '9.6');
INSERT INTO carton(carton, MONO, CurrentOperation, NW) VALUES('CT0002', 'MO2026001', '019', '8.2');

CREATE TABLE LotTestRecords(LotSN TEXT, OperationID TEXT, WorkingUnitID TEXT, UserID TEXT, ShiftID TEXT, StartDate TEXT, EndDate TEXT,
    Status TEXT, Comment TEXT, Type TEXT, TestName TEXT, FixtureNo TEXT, CableNo TEXT, InstrumentNo TEXT, Version TEXT, Platform TEXT,
    FailCode TEXT, FailCodeDesc TEXT, createdate TEXT);

CREATE TABLE tb_Log(LogTime TEXT, Content TEXT, Account TEXT);
