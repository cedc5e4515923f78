-- Tables of the public database and of each shop's database; both are made from this file.
CREATE TABLE News (id INT, title NVARCHAR(200), content NVARCHAR(4000), type INT, time DATETIME);
CREATE TABLE ErrorRecord (message NVARCHAR(4000), sqltext NVARCHAR(4000), time DATETIME);
CREATE TABLE Version (id INT, version NVARCHAR(50), url NVARCHAR(400), time DATETIME);
CREATE TABLE UpdateFile (id INT, type INT, filename NVARCHAR(400));
CREATE TABLE Users (userid BIGINT, username NVARCHAR(100), password NVARCHAR(100), login_time DATETIME);
CREATE TABLE UserActivity (userid BIGINT, ip NVARCHAR(50), time DATETIME);
CREATE TABLE Shop (shopid BIGINT, username NVARCHAR(100), password NVARCHAR(100), appkey NVARCHAR(50), appsecret NVARCHAR(100),
    sessionkey NVARCHAR(200), allow INT, authorize_time DATETIME, last_service_time DATETIME, con NVARCHAR(400));
CREATE TABLE PrintLocation (shopid BIGINT, company NVARCHAR(50), textbox NVARCHAR(50), x INT, y INT, height INT, length INT, defaultString NVARCHAR(200));
CREATE TABLE SendInfo (shopid BIGINT, name NVARCHAR(50), phone NVARCHAR(50), checkname NVARCHAR(50), youzheng NVARCHAR(20), adress NVARCHAR(400));
CREATE TABLE OutSid (shopid BIGINT, company NVARCHAR(50), out_sid NVARCHAR(50));
CREATE TABLE TabIndex (shopid BIGINT, tab_index INT);
CREATE TABLE PostCode (company_code NVARCHAR(50), company_name NVARCHAR(100));
CREATE TABLE PrintInfo (shopid BIGINT, tid BIGINT, image_url NVARCHAR(400));
CREATE TABLE HisMain (shopid BIGINT, tid BIGINT, status NVARCHAR(50), buyer_nick NVARCHAR(100), payment DECIMAL(18,2), created DATETIME, modified DATETIME,
    receiver_name NVARCHAR(100), out_sid NVARCHAR(50), company_code NVARCHAR(50));
CREATE TABLE HisChild (shopid BIGINT, tid BIGINT, oid BIGINT, num_iid BIGINT, sku_id BIGINT, status NVARCHAR(50));
CREATE TABLE Logistics (shopid BIGINT, tid BIGINT, out_sid NVARCHAR(50), company_code NVARCHAR(50), status NVARCHAR(50), modified DATETIME);
CREATE TABLE Commondity (shopid BIGINT, num_iid BIGINT, title NVARCHAR(200), approve_status NVARCHAR(50), modified DATETIME, Is_Syn INT);
CREATE TABLE Sku (shopid BIGINT, num_iid BIGINT, sku_id BIGINT, quantity INT, Is_Syn INT);
