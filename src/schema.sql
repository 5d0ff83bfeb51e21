create table SYS_VAR (VAR_NAME varchar(50) primary key, VAR_VALUE varchar(255));
create table SYS_TABLE (TABLE_NAME varchar(50) primary key, ID_FIELD varchar(50));
create table SYS_KEY (TABLE_NAME varchar(50) primary key, LAST_NUM numeric(18,0));
insert into SYS_VAR values ('VERSION', '1.90');
insert into SYS_TABLE values ('SYS_VAR', 'VAR_NAME'), ('SYS_TABLE', 'TABLE_NAME'), ('SYS_KEY', 'TABLE_NAME');
