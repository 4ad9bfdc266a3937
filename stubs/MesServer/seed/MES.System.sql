-- MES server stand-in: seed of the system database MES.System, made fresh at each start.
CREATE TABLE tb_DataSet(DataSetID TEXT PRIMARY KEY, DataSetName TEXT, DBName TEXT);
INSERT INTO tb_DataSet VALUES('normal', 'Normal', 'MES.Normal');
