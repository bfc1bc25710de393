-- Stand-in for the company's database: the tables the SelmeZa app reads and writes, and the two
-- procedures it calls (App_Login, Torrizo_Cal2), written from the SQL the app sends and the
-- columns it reads back. Loaded by stubs/db/start into a utf8mb4, case-insensitive database.
-- Business day = CURDATE() of the server (the machine's time zone).
-- Warehouses: '본사_main' is the head office warehouse; every other name in c_store is a store.

-- ---------------------------------------------------------------------------------------------
-- Tables named by the app
-- ---------------------------------------------------------------------------------------------

CREATE TABLE `0_app_init` (
    AppName    VARCHAR(50)  NOT NULL PRIMARY KEY,
    ServerName VARCHAR(100) NOT NULL DEFAULT '',
    Version    VARCHAR(20)  NOT NULL,
    OTAURL     VARCHAR(500) NOT NULL DEFAULT '',
    ExtStr     VARCHAR(500) NOT NULL DEFAULT ''
);

-- Products. No wdate / warehouse / wh_q / edate columns: the app joins on it with unqualified names.
CREATE TABLE c_product (
    prodcode      VARCHAR(50)  NOT NULL PRIMARY KEY,
    prodname      VARCHAR(200) NOT NULL DEFAULT '',
    koreaname     VARCHAR(200) NOT NULL DEFAULT '',
    barcode       VARCHAR(50)  NOT NULL DEFAULT '',
    shape         VARCHAR(50)  NOT NULL DEFAULT '',   -- 형태코드 (photo name: shape + '.jpg')
    speccode      VARCHAR(50)  NOT NULL DEFAULT '',   -- 제조사코드
    brand         VARCHAR(100) NOT NULL DEFAULT '',
    maincategory  VARCHAR(100) NOT NULL DEFAULT '',   -- 대분류
    gb            VARCHAR(10)  NOT NULL DEFAULT 'YES', -- 'YES' = live product
    price         INT          NOT NULL DEFAULT 0,    -- 소비자가
    purchaseprice INT          NOT NULL DEFAULT 0,    -- 매입가
    mainprice     INT          NOT NULL DEFAULT 0,    -- 상시가 (everyday selling price)
    outletprice   INT          NOT NULL DEFAULT 0,    -- 아울렛가
    companyname   VARCHAR(100) NOT NULL DEFAULT '',   -- supplier
    incomecost    DECIMAL(12,2) NOT NULL DEFAULT 0,   -- standard cost (used when e_purchasecost has none)
    KEY ix_barcode (barcode),
    KEY ix_brand_mc (brand, maincategory)
);

-- Sales lines. warehouse = where it shipped from ('본사_main' or the store), sname = store or
-- customer, category = customer group (거래처그룹); brand / maincategory copied from the product.
CREATE TABLE e_salesstatus (
    idx          INT AUTO_INCREMENT PRIMARY KEY,
    edate        DATE         NOT NULL,
    prodcode     VARCHAR(50)  NOT NULL,
    quantity     INT          NOT NULL DEFAULT 0,
    esum         DECIMAL(15,2) NOT NULL DEFAULT 0,
    warehouse    VARCHAR(100) NOT NULL DEFAULT '',
    sname        VARCHAR(100) NOT NULL DEFAULT '',
    category     VARCHAR(100) NOT NULL DEFAULT '',
    brand        VARCHAR(100) NOT NULL DEFAULT '',
    maincategory VARCHAR(100) NOT NULL DEFAULT '',
    KEY ix_edate (edate),
    KEY ix_prodcode (prodcode)
);

-- Purchase costs (최근 원가).
CREATE TABLE e_purchasecost (
    idx        INT AUTO_INCREMENT PRIMARY KEY,
    edate      DATE          NOT NULL,
    prodcode   VARCHAR(50)   NOT NULL,
    incomecost DECIMAL(12,2) NOT NULL DEFAULT 0,
    KEY ix_prodcode (prodcode, edate)
);

-- Stocktake sessions: one row per main category of a brand, or one '전체' row (maincategory '').
CREATE TABLE b_maincategorylist (
    idx          INT AUTO_INCREMENT PRIMARY KEY,
    wdate        DATETIME     DEFAULT CURRENT_TIMESTAMP,
    warehouse    VARCHAR(100) NOT NULL DEFAULT '',
    brand        VARCHAR(100) NOT NULL DEFAULT '',
    maincategory VARCHAR(100) NOT NULL DEFAULT '',
    worker       VARCHAR(50)  NOT NULL DEFAULT '',
    end_gb       TINYINT      NOT NULL DEFAULT 0,
    q            INT          NOT NULL DEFAULT 0
);

-- Counted quantities (실사), one row per entry. No maincategory column.
CREATE TABLE b_warehouse_q (
    idx       INT AUTO_INCREMENT PRIMARY KEY,
    wdate     DATETIME     DEFAULT CURRENT_TIMESTAMP,
    warehouse VARCHAR(100) NOT NULL DEFAULT '',
    brand     VARCHAR(100) NOT NULL DEFAULT '',
    prodcode  VARCHAR(50)  NOT NULL DEFAULT '',
    quantity  INT          NOT NULL DEFAULT 0,
    worker    VARCHAR(50)  NOT NULL DEFAULT '',
    end_gb    TINYINT      NOT NULL DEFAULT 0
);

-- Computer comparison / confirmed quantities (전산비교, 확정). No maincategory column.
-- worker: 'Server' = system and count agree, 'X' = differ and not confirmed yet, else who confirmed.
CREATE TABLE b_fix_q (
    idx       INT AUTO_INCREMENT PRIMARY KEY,
    wdate     DATETIME     DEFAULT CURRENT_TIMESTAMP,
    warehouse VARCHAR(100) NOT NULL DEFAULT '',
    brand     VARCHAR(100) NOT NULL DEFAULT '',
    prodcode  VARCHAR(50)  NOT NULL DEFAULT '',
    server_q  INT          NOT NULL DEFAULT 0,
    wh_q      INT          NOT NULL DEFAULT 0,
    reason    VARCHAR(500) NOT NULL DEFAULT '',
    quantity  INT          NOT NULL DEFAULT 0,
    worker    VARCHAR(50)  NOT NULL DEFAULT '',
    end_gb    TINYINT      NOT NULL DEFAULT 0
);

-- Counter lists: gb 1 본점 주문서, 2 본점 선출고용, 3 카운트 APP.
CREATE TABLE b_counter (
    idx       INT AUTO_INCREMENT PRIMARY KEY,
    wdate     DATETIME     DEFAULT CURRENT_TIMESTAMP,
    gb        TINYINT      NOT NULL DEFAULT 3,
    warehouse VARCHAR(100) NOT NULL DEFAULT '',
    prodcode  VARCHAR(50)  NOT NULL DEFAULT '',
    quantity  INT          NOT NULL DEFAULT 0,
    worker    VARCHAR(50)  NOT NULL DEFAULT '',
    memo      VARCHAR(500) NOT NULL DEFAULT ''
);

-- Price tag requests: gb 2 = pending.
CREATE TABLE b_ptag (
    idx       INT AUTO_INCREMENT PRIMARY KEY,
    wdate     DATETIME     DEFAULT CURRENT_TIMESTAMP,
    warehouse VARCHAR(100) NOT NULL DEFAULT '',
    gb        TINYINT      NOT NULL DEFAULT 2,
    worker    VARCHAR(50)  NOT NULL DEFAULT '',   -- requester
    barcode   VARCHAR(50)  NOT NULL DEFAULT '',
    str1      VARCHAR(200) NOT NULL DEFAULT '',   -- 행사명
    str2      VARCHAR(200) NOT NULL DEFAULT '',   -- 행사기간
    price     INT          NOT NULL DEFAULT 0     -- price on the tag
);

-- ---------------------------------------------------------------------------------------------
-- Tables only the procedures and the app's helpers use
-- ---------------------------------------------------------------------------------------------

-- Activity log written by LogActivity.Insert_Log: INSERT INTO app_log (page, msg, uid, dept).
CREATE TABLE app_log (
    idx   INT AUTO_INCREMENT PRIMARY KEY,
    wdate DATETIME     DEFAULT CURRENT_TIMESTAMP,
    page  VARCHAR(300) NULL,
    msg   TEXT         NULL,
    uid   VARCHAR(50)  NULL,
    dept  VARCHAR(100) NULL
);

-- Users. check_pw 'TRUE' = must change the password at the next login (initial pw = last 4
-- digits of phone). cgroup: 일반 / 매니저 / 팀장 / 임원 / 개발자. gb 'YES' = may log in.
CREATE TABLE c_user (
    `user`     VARCHAR(20)  NOT NULL PRIMARY KEY,
    pw         VARCHAR(50)  NOT NULL,
    phone      VARCHAR(20)  NOT NULL DEFAULT '',
    check_pw   VARCHAR(10)  NOT NULL DEFAULT 'FALSE',
    cgroup     VARCHAR(20)  NOT NULL DEFAULT '일반',
    department VARCHAR(100) NOT NULL DEFAULT '',
    gb         VARCHAR(10)  NOT NULL DEFAULT 'YES'
);

-- Warehouses: '본사_main' and the stores. Get_GNames lists the stores (gb 'YES') without '본사_main'.
CREATE TABLE c_store (
    sname VARCHAR(100) NOT NULL PRIMARY KEY,
    gb    VARCHAR(10)  NOT NULL DEFAULT 'YES',
    sort  INT          NOT NULL DEFAULT 0
);

-- System stock per warehouse.
CREATE TABLE c_stock (
    warehouse VARCHAR(100) NOT NULL,
    prodcode  VARCHAR(50)  NOT NULL,
    quantity  INT          NOT NULL DEFAULT 0,
    PRIMARY KEY (warehouse, prodcode),
    KEY ix_prodcode (prodcode)
);

-- Events (행사): event price valid from sdate to edate.
CREATE TABLE c_event (
    idx        INT AUTO_INCREMENT PRIMARY KEY,
    prodcode   VARCHAR(50)  NOT NULL,
    eventname  VARCHAR(200) NOT NULL DEFAULT '',
    eventprice INT          NOT NULL DEFAULT 0,
    sdate      DATE         NOT NULL,
    edate      DATE         NOT NULL,
    KEY ix_prodcode (prodcode)
);

-- Head office (ChatNi) location of a product.
CREATE TABLE c_location (
    idx      INT AUTO_INCREMENT PRIMARY KEY,
    prodcode VARCHAR(50)  NOT NULL,
    location VARCHAR(100) NOT NULL DEFAULT '',
    wdate    DATETIME     DEFAULT CURRENT_TIMESTAMP,
    KEY ix_prodcode (prodcode)
);

-- Rack (RackNi) locations by barcode, with the quantity stored there.
CREATE TABLE c_rackni (
    idx      INT AUTO_INCREMENT PRIMARY KEY,
    barcode  VARCHAR(50)  NOT NULL,
    location VARCHAR(100) NOT NULL DEFAULT '',
    quantity INT          NOT NULL DEFAULT 0,
    worker   VARCHAR(50)  NOT NULL DEFAULT '',
    wdate    DATETIME     DEFAULT CURRENT_TIMESTAMP,
    KEY ix_barcode (barcode)
);

-- ---------------------------------------------------------------------------------------------
-- Views used by the procedures
-- ---------------------------------------------------------------------------------------------

-- Stock per product: all_q = every warehouse, main_q = 본사_main, wh_q = the stores.
CREATE VIEW v_stock AS
SELECT prodcode,
       SUM(quantity) AS all_q,
       SUM(CASE WHEN warehouse = '본사_main' THEN quantity ELSE 0 END) AS main_q,
       SUM(CASE WHEN warehouse <> '본사_main' THEN quantity ELSE 0 END) AS wh_q
FROM c_stock
GROUP BY prodcode;

-- The event running today for a product (the latest one when several overlap).
CREATE VIEW v_event AS
SELECT e.prodcode, e.eventname, e.eventprice, e.sdate, e.edate
FROM c_event e
WHERE CURDATE() BETWEEN e.sdate AND e.edate
  AND e.idx = (SELECT MAX(e2.idx) FROM c_event e2
               WHERE e2.prodcode = e.prodcode AND CURDATE() BETWEEN e2.sdate AND e2.edate);

-- Product with its search text, last purchase cost, stock totals, rack quantity and event.
CREATE VIEW v_product AS
SELECT p.prodcode, p.prodname, p.koreaname, p.barcode, p.shape, p.speccode, p.brand, p.maincategory,
       p.gb, p.price, p.purchaseprice, p.mainprice, p.outletprice, p.companyname,
       REPLACE(CONCAT(p.prodcode, p.prodname, p.koreaname, p.barcode, p.shape), ' ', '') AS searchstr,
       IFNULL((SELECT c.incomecost FROM e_purchasecost c
               WHERE c.prodcode = p.prodcode AND c.incomecost <> 0
               ORDER BY c.edate DESC, c.idx DESC LIMIT 1), p.incomecost) AS incomecost,
       IFNULL(s.all_q, 0) AS all_q,
       IFNULL(s.main_q, 0) AS main_q,
       IFNULL(s.wh_q, 0) AS wh_q,
       IFNULL((SELECT SUM(r.quantity) FROM c_rackni r WHERE r.barcode = p.barcode AND p.barcode <> ''), 0) AS rackniq,
       ev.eventname, ev.eventprice, ev.sdate AS event_sdate, ev.edate AS event_edate
FROM c_product p
LEFT JOIN v_stock s ON s.prodcode = p.prodcode
LEFT JOIN v_event ev ON ev.prodcode = p.prodcode;

-- ---------------------------------------------------------------------------------------------
-- Procedures
-- ---------------------------------------------------------------------------------------------

DELIMITER //

-- App_Login(mode, p2, p3, p4, p5)
--   Login      p2 id, p3 password  -> user, phone, pw, check_pw, cgroup, department, gb (no row = wrong)
--   ChangePW   p2 new password, p3 id -> (no result) pw changed, check_pw cleared
--   Get_GNames                      -> sname of every store (without 본사_main)
CREATE PROCEDURE App_Login(
    IN p_mode VARCHAR(50), IN p2 VARCHAR(500), IN p3 VARCHAR(500), IN p4 VARCHAR(500), IN p5 VARCHAR(500))
BEGIN
    IF p_mode = 'Login' THEN
        SELECT u.`user`, u.phone, u.pw, u.check_pw, u.cgroup, u.department, u.gb
        FROM c_user u
        WHERE u.`user` = p2 AND u.pw = p3 AND p3 <> '' AND u.gb = 'YES';
    ELSEIF p_mode = 'ChangePW' THEN
        UPDATE c_user SET pw = p2, check_pw = 'FALSE' WHERE `user` = p3 AND p2 <> '';
    ELSEIF p_mode = 'Get_GNames' THEN
        SELECT s.sname FROM c_store s
        WHERE s.sname <> '본사_main' AND s.gb = 'YES'
        ORDER BY s.sort, s.sname;
    ELSE
        SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'App_Login: unknown mode';
    END IF;
END //

-- Torrizo_Cal2(mode, p2 .. p10): every argument arrives as text. One result set per reading mode;
-- the writing modes return none. See the mode comments below for the arguments.
CREATE PROCEDURE Torrizo_Cal2(
    IN p_mode VARCHAR(50),
    IN p2 VARCHAR(500), IN p3 VARCHAR(500), IN p4 VARCHAR(500), IN p5 VARCHAR(500), IN p6 VARCHAR(500),
    IN p7 VARCHAR(500), IN p8 VARCHAR(500), IN p9 VARCHAR(500), IN p10 VARCHAR(500))
BEGIN
    DECLARE v_q INT DEFAULT 0;
    DECLARE v_gb INT DEFAULT 0;
    DECLARE v_price INT DEFAULT 0;

    -- torrizo_cal2: product search. p2 store, p3 text (code, name, Korean name, barcode, shape),
    -- p4 brand, p5 maincategory ('' = all). my_q = stock of p2, main_q = 본사_main, all_q = all
    -- warehouses, wh_q = the stores; d_day = days left of today's event ('' = none); quantity =
    -- units sold in the last 30 days at p2 (본사_main: shipped from it); rackniq = on the racks.
    IF p_mode = 'torrizo_cal2' THEN
        SELECT p.prodname, p.prodcode, p.brand, p.maincategory, p.shape, p.barcode, p.koreaname, p.searchstr,
               p.purchaseprice, p.price, p.mainprice, p.outletprice, p.companyname, p.incomecost,
               p.all_q, p.main_q, p.wh_q, IFNULL(m.quantity, 0) AS my_q,
               IFNULL(DATEDIFF(p.event_edate, CURDATE()), '') AS d_day,
               IFNULL((SELECT SUM(a.quantity) FROM e_salesstatus a
                       WHERE a.prodcode = p.prodcode AND a.edate > CURDATE() - INTERVAL 30 DAY
                         AND (p2 = '전체' OR (p2 = '본사_main' AND a.warehouse = p2)
                              OR (p2 <> '본사_main' AND a.sname = p2))), 0) AS quantity,
               p.rackniq
        FROM v_product p
        LEFT JOIN c_stock m ON m.prodcode = p.prodcode AND m.warehouse = p2
        WHERE (p3 = '' OR p.searchstr LIKE CONCAT('%', REPLACE(p3, ' ', ''), '%'))
          AND (p4 = '' OR p.brand = p4)
          AND (p5 = '' OR p.maincategory = p5)
        ORDER BY p.brand, p.maincategory, p.prodname;

    -- torrizo_cal_prodcode: one product by code. p2 prodcode, p3 store ('전체': my_q = all_q).
    -- Same columns as torrizo_cal2 without rackniq.
    ELSEIF p_mode = 'torrizo_cal_prodcode' THEN
        SELECT p.prodname, p.prodcode, p.brand, p.maincategory, p.shape, p.barcode, p.koreaname, p.searchstr,
               p.purchaseprice, p.price, p.mainprice, p.outletprice, p.companyname, p.incomecost,
               p.all_q, p.main_q, p.wh_q,
               CASE WHEN p3 = '전체' THEN p.all_q ELSE IFNULL(m.quantity, 0) END AS my_q,
               IFNULL(DATEDIFF(p.event_edate, CURDATE()), '') AS d_day,
               IFNULL((SELECT SUM(a.quantity) FROM e_salesstatus a
                       WHERE a.prodcode = p.prodcode AND a.edate > CURDATE() - INTERVAL 30 DAY
                         AND (p3 = '전체' OR (p3 = '본사_main' AND a.warehouse = p3)
                              OR (p3 <> '본사_main' AND a.sname = p3))), 0) AS quantity
        FROM v_product p
        LEFT JOIN c_stock m ON m.prodcode = p.prodcode AND m.warehouse = p3
        WHERE p.prodcode = p2;

    -- Stocktake target lists: brand / maincategory, q = stock of the warehouse, q_cnt = products
    -- of it in stock there, wdate = the last finished count ('' = never).
    -- torrizo_cal_all_q: p2 warehouse; one row per brand (maincategory = its main categories).
    ELSEIF p_mode = 'torrizo_cal_all_q' THEN
        SELECT p.brand, GROUP_CONCAT(DISTINCT p.maincategory ORDER BY p.maincategory) AS maincategory,
               IFNULL(SUM(s.quantity), 0) AS q,
               COUNT(CASE WHEN s.quantity > 0 THEN 1 END) AS q_cnt,
               IFNULL((SELECT DATE_FORMAT(MAX(l.wdate), '%Y-%m-%d') FROM b_maincategorylist l
                       WHERE l.warehouse = p2 AND l.end_gb = 1 AND (l.brand = p.brand OR l.brand = '전체')), '') AS wdate
        FROM c_product p
        LEFT JOIN c_stock s ON s.prodcode = p.prodcode AND s.warehouse = p2
        WHERE p.gb = 'YES'
        GROUP BY p.brand
        ORDER BY p.brand;

    -- torrizo_brand_q: p2 warehouse, p3 brand search text.  torrizo_brand_main_q: p2 search (본사_main).
    ELSEIF p_mode IN ('torrizo_brand_q', 'torrizo_brand_main_q') THEN
        SELECT x.brand, x.q, x.q_cnt,
               IFNULL((SELECT DATE_FORMAT(MAX(l.wdate), '%Y-%m-%d') FROM b_maincategorylist l
                       WHERE l.warehouse = x.wh AND l.end_gb = 1 AND (l.brand = x.brand OR l.brand = '전체')), '') AS wdate
        FROM (SELECT p.brand, w.wh,
                     IFNULL(SUM(s.quantity), 0) AS q,
                     COUNT(CASE WHEN s.quantity > 0 THEN 1 END) AS q_cnt
              FROM (SELECT CASE WHEN p_mode = 'torrizo_brand_q' THEN p2 ELSE '본사_main' END AS wh,
                           CASE WHEN p_mode = 'torrizo_brand_q' THEN p3 ELSE p2 END AS stext) w
              JOIN c_product p ON p.gb = 'YES' AND (w.stext = '' OR p.brand LIKE CONCAT('%', w.stext, '%'))
              LEFT JOIN c_stock s ON s.prodcode = p.prodcode AND s.warehouse = w.wh
              GROUP BY p.brand, w.wh) x
        ORDER BY x.brand;

    -- torrizo_maincategory_q: p2 warehouse, p3 brand, p4 search text.
    -- torrizo_maincategory_main_q: p2 brand, p3 search text (본사_main).
    ELSEIF p_mode IN ('torrizo_maincategory_q', 'torrizo_maincategory_main_q') THEN
        SELECT x.maincategory, x.q, x.q_cnt,
               IFNULL((SELECT DATE_FORMAT(MAX(l.wdate), '%Y-%m-%d') FROM b_maincategorylist l
                       WHERE l.warehouse = x.wh AND l.end_gb = 1
                         AND ((l.brand = x.brand AND l.maincategory = x.maincategory) OR l.brand = '전체')), '') AS wdate
        FROM (SELECT p.brand, p.maincategory, w.wh,
                     IFNULL(SUM(s.quantity), 0) AS q,
                     COUNT(CASE WHEN s.quantity > 0 THEN 1 END) AS q_cnt
              FROM (SELECT CASE WHEN p_mode = 'torrizo_maincategory_q' THEN p2 ELSE '본사_main' END AS wh,
                           CASE WHEN p_mode = 'torrizo_maincategory_q' THEN p3 ELSE p2 END AS brand,
                           CASE WHEN p_mode = 'torrizo_maincategory_q' THEN p4 ELSE p3 END AS stext) w
              JOIN c_product p ON p.gb = 'YES' AND p.brand = w.brand
                               AND (w.stext = '' OR p.maincategory LIKE CONCAT('%', w.stext, '%'))
              LEFT JOIN c_stock s ON s.prodcode = p.prodcode AND s.warehouse = w.wh
              GROUP BY p.brand, p.maincategory, w.wh) x
        ORDER BY x.maincategory;

    -- Computer comparison (전산비교): p2 warehouse, p3 brand of the session ('전체' = whole
    -- warehouse). Writes one b_fix_q row per product of the session's scope (the products in
    -- stock of the brand's open main categories, or of the warehouse for '전체'; plus any product
    -- counted in it; others are added by hand on Insert_Fix):
    -- server_q = system stock, wh_q = sum of the open counts, quantity = wh_q,
    -- worker 'Server' when they agree, 'X' when they differ. Returns nothing.
    ELSEIF p_mode IN ('torrizo_fixq', 'torrizo_fixq_all', 'torrizo_fixq_main', 'torrizo_fixq_main_all') THEN
        INSERT INTO b_fix_q (warehouse, brand, prodcode, server_q, wh_q, reason, quantity, worker, end_gb)
        SELECT p2, p3, p.prodcode, IFNULL(s.quantity, 0), IFNULL(c.q, 0), '', IFNULL(c.q, 0),
               CASE WHEN IFNULL(s.quantity, 0) = IFNULL(c.q, 0) THEN 'Server' ELSE 'X' END, 0
        FROM c_product p
        LEFT JOIN c_stock s ON s.prodcode = p.prodcode AND s.warehouse = p2
        LEFT JOIN (SELECT w.prodcode, SUM(w.quantity) AS q FROM b_warehouse_q w
                   WHERE w.end_gb = 0 AND w.warehouse = p2 AND w.brand = p3
                   GROUP BY w.prodcode) c ON c.prodcode = p.prodcode
        WHERE c.prodcode IS NOT NULL
           OR (IFNULL(s.quantity, 0) <> 0
               AND (p3 = '전체'
                    OR (p.brand = p3
                        AND p.maincategory IN (SELECT l.maincategory FROM b_maincategorylist l
                                               WHERE l.warehouse = p2 AND l.brand = p3 AND l.end_gb = 0))))
        ORDER BY p.maincategory, p.prodcode;

    -- Counter lists (b_counter). Column order read by position (Model_Common Str0..):
    -- 0 구분, 1 날짜, 2 수량, 3 품명, 4 품목코드, 5 형태코드, 6 바코드, 7 매장, 8 작업자, 9 메모,
    -- 10 브랜드, 11 대분류, 12 제조사코드, 13 idx, 14 전체재고, 15 본사재고, 16 선택매장재고.
    -- calc_cal1: p3 store, p6 gb -> the store's list for that gb, newest first.
    ELSEIF p_mode = 'calc_cal1' THEN
        SELECT CASE c.gb WHEN 1 THEN '본점 주문서' WHEN 2 THEN '본점 선출고용' WHEN 3 THEN '카운트 APP' ELSE c.gb END AS 구분,
               DATE_FORMAT(c.wdate, '%Y-%m-%d %H:%i') AS 날짜, c.quantity AS 수량,
               IFNULL(p.prodname, '') AS 품명, c.prodcode AS 품목코드, IFNULL(p.shape, '') AS 형태코드,
               IFNULL(p.barcode, '') AS 바코드, c.warehouse AS 매장, c.worker AS 작업자, c.memo AS 메모,
               IFNULL(p.brand, '') AS 브랜드, IFNULL(p.maincategory, '') AS 대분류, IFNULL(p.speccode, '') AS 제조사코드,
               c.idx AS idx, IFNULL(s.all_q, 0) AS 전체재고, IFNULL(s.main_q, 0) AS 본사재고,
               IFNULL(m.quantity, 0) AS 선택매장재고
        FROM b_counter c
        LEFT JOIN c_product p ON p.prodcode = c.prodcode
        LEFT JOIN v_stock s ON s.prodcode = c.prodcode
        LEFT JOIN c_stock m ON m.prodcode = c.prodcode AND m.warehouse = c.warehouse
        WHERE c.warehouse = p3 AND c.gb = CASE WHEN p6 REGEXP '^[0-9]+$' THEN p6 ELSE -1 END
        ORDER BY c.wdate DESC, c.idx DESC;

    -- calc_cal3: the scanned product, in the calc_cal1 layout, ready for a new entry (수량, 메모
    -- and idx empty). p2 user, p3 store, p4 barcode, p5 (a WHERE text from the app; not run),
    -- p6 gb.
    ELSEIF p_mode = 'calc_cal3' THEN
        SELECT CASE p6 WHEN '1' THEN '본점 주문서' WHEN '2' THEN '본점 선출고용' WHEN '3' THEN '카운트 APP' ELSE p6 END AS 구분,
               DATE_FORMAT(NOW(), '%Y-%m-%d %H:%i') AS 날짜, '' AS 수량,
               p.prodname AS 품명, p.prodcode AS 품목코드, p.shape AS 형태코드, p.barcode AS 바코드,
               p3 AS 매장, p2 AS 작업자, '' AS 메모, p.brand AS 브랜드, p.maincategory AS 대분류,
               p.speccode AS 제조사코드, '' AS idx, p.all_q AS 전체재고, p.main_q AS 본사재고,
               IFNULL(m.quantity, 0) AS 선택매장재고
        FROM v_product p
        LEFT JOIN c_stock m ON m.prodcode = p.prodcode AND m.warehouse = p3
        WHERE p.barcode = p4 AND p4 <> ''
        ORDER BY p.gb = 'YES' DESC, p.prodcode;

    -- calc_cal4 / calc_cal5: live products to add to a counter list. p2 product code ('' = any),
    -- p3 store, p4 brand, p5 maincategory, p6 text ('' = all). Columns by position:
    -- 0 prodcode, 1 maincategory, 2 prodname, 3 barcode, 4 stock of p3, 5 stock of 본사_main, 6 koreaname.
    ELSEIF p_mode IN ('calc_cal4', 'calc_cal5') THEN
        SELECT p.prodcode, p.maincategory, p.prodname, p.barcode,
               IFNULL(m.quantity, 0) AS my_q, p.main_q, p.koreaname
        FROM v_product p
        LEFT JOIN c_stock m ON m.prodcode = p.prodcode AND m.warehouse = p3
        WHERE p.gb = 'YES'
          AND (p2 = '' OR p.prodcode = p2)
          AND (p4 = '' OR p.brand = p4)
          AND (p5 = '' OR p.maincategory = p5)
          AND (p6 = '' OR p.searchstr LIKE CONCAT('%', REPLACE(p6, ' ', ''), '%'))
        ORDER BY p.maincategory, p.prodname;

    -- inst1: add an entry. p2 prodcode, p3 quantity, p4 store, p5 user, p6 memo, p10 gb.
    -- A quantity that is not a whole number is saved as 0.
    ELSEIF p_mode = 'inst1' THEN
        SET v_q = CASE WHEN TRIM(p3) REGEXP '^-?[0-9]{1,9}$' THEN CAST(TRIM(p3) AS SIGNED) ELSE 0 END;
        SET v_gb = CASE WHEN p10 REGEXP '^[0-9]{1,3}$' THEN CAST(p10 AS SIGNED) ELSE 3 END;
        IF p2 <> '' THEN
            INSERT INTO b_counter (gb, warehouse, prodcode, quantity, worker, memo)
            VALUES (v_gb, p4, p2, v_q, p5, IFNULL(p6, ''));
        END IF;

    -- inst2: update entry p9 (idx): quantity p3, memo p6, worker p5.
    -- A quantity that is not a whole number is saved as 0.
    ELSEIF p_mode = 'inst2' THEN
        SET v_q = CASE WHEN TRIM(p3) REGEXP '^-?[0-9]{1,9}$' THEN CAST(TRIM(p3) AS SIGNED) ELSE 0 END;
        IF p9 REGEXP '^[0-9]{1,10}$' THEN
            UPDATE b_counter SET quantity = v_q, memo = IFNULL(p6, ''), worker = p5
            WHERE idx = CAST(p9 AS UNSIGNED);
        END IF;

    -- PTagList: price tag data of barcode p2 in store p3. 행사 '2' = an event runs today (then
    -- str1 = its name, str2 = its period, 판매가 = its price), else '1' and 판매가 = 상시가.
    ELSEIF p_mode = 'PTagList' THEN
        SELECT p.koreaname AS 한글명, p.barcode AS 바코드,
               IFNULL(p.eventname, '') AS str1,
               IFNULL(CONCAT(DATE_FORMAT(p.event_sdate, '%Y-%m-%d'), ' ~ ', DATE_FORMAT(p.event_edate, '%Y-%m-%d')), '') AS str2,
               IFNULL(m.quantity, 0) AS 매장재고, p.price AS 소비자가, p.mainprice AS 상시가,
               IFNULL(p.eventprice, p.mainprice) AS 판매가,
               CASE WHEN p.eventname IS NULL THEN '1' ELSE '2' END AS 행사,
               p.shape AS 형태
        FROM v_product p
        LEFT JOIN c_stock m ON m.prodcode = p.prodcode AND m.warehouse = p3
        WHERE p.barcode = p2 AND p2 <> ''
        ORDER BY p.gb = 'YES' DESC, p.prodcode
        LIMIT 1;

    -- PTagListM: the pending requests (gb 2) of store p2. color_gb '1' = 상시 (no event name or
    -- period on the tag), '2' = 행사.
    ELSEIF p_mode = 'PTagListM' THEN
        SELECT IFNULL((SELECT p.prodname FROM c_product p WHERE p.barcode = t.barcode
                       ORDER BY p.gb = 'YES' DESC, p.prodcode LIMIT 1), '') AS prodname,
               FORMAT(t.price, 0) AS saleprice,
               IFNULL(CONCAT(ROUND(100 - t.price * 100 /
                      NULLIF((SELECT p.price FROM c_product p WHERE p.barcode = t.barcode
                              ORDER BY p.gb = 'YES' DESC, p.prodcode LIMIT 1), 0)), '%'), '') AS disrate,
               t.barcode, t.idx,
               CASE WHEN t.str1 = '' AND t.str2 = '' THEN '1' ELSE '2' END AS color_gb
        FROM b_ptag t
        WHERE t.warehouse = p2 AND t.gb = 2
        ORDER BY t.wdate DESC, t.idx DESC;

    -- PTagListMAdd: request a tag. p2 store, p3 requester, p4 str1, p5 str2, p6 price (no commas;
    -- empty = the product's current price), p7 barcode, p10 gb ('2'). A pending request of the
    -- same barcode in the store is replaced. Ends with the INSERT (1 row, or 0 for an unknown
    -- barcode), so the caller's affected-row count is never -1.
    ELSEIF p_mode = 'PTagListMAdd' THEN
        SET v_gb = CASE WHEN p10 REGEXP '^[0-9]{1,3}$' THEN CAST(p10 AS SIGNED) ELSE 2 END;
        SET v_price = CASE WHEN TRIM(p6) REGEXP '^[0-9]{1,9}$' THEN CAST(TRIM(p6) AS SIGNED) ELSE NULL END;
        DELETE FROM b_ptag WHERE warehouse = p2 AND barcode = p7 AND gb = v_gb AND p7 <> '';
        INSERT INTO b_ptag (warehouse, gb, worker, barcode, str1, str2, price)
        SELECT p2, v_gb, p3, p.barcode, IFNULL(p4, ''), IFNULL(p5, ''),
               IFNULL(v_price, IFNULL(p.eventprice, p.mainprice))
        FROM v_product p
        WHERE p.barcode = p7 AND p7 <> ''
        ORDER BY p.gb = 'YES' DESC, p.prodcode
        LIMIT 1;

    -- PopGetBarcode: live products matching text p2 ('' = all).
    ELSEIF p_mode = 'PopGetBarcode' THEN
        SELECT p.prodname, p.maincategory, p.prodcode, p.barcode, p.shape
        FROM v_product p
        WHERE p.gb = 'YES' AND (p2 = '' OR p.searchstr LIKE CONCAT('%', REPLACE(p2, ' ', ''), '%'))
        ORDER BY p.prodname, p.prodcode;

    -- Pop_LocationDataChatNi: head office location(s) of product p2 (the app shows the last row).
    ELSEIF p_mode = 'Pop_LocationDataChatNi' THEN
        SELECT l.location FROM c_location l WHERE l.prodcode = p2 ORDER BY l.wdate, l.idx;

    -- Pop_LocationDataRackNi: rack locations of barcode p2; wdate as 'YYYY-MM-DD HH:MM:SS' text.
    ELSEIF p_mode = 'Pop_LocationDataRackNi' THEN
        SELECT r.location, r.quantity, r.worker, DATE_FORMAT(r.wdate, '%Y-%m-%d %H:%i:%s') AS wdate
        FROM c_rackni r WHERE r.barcode = p2 AND p2 <> '' ORDER BY r.location, r.idx;

    ELSE
        SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Torrizo_Cal2: unknown mode';
    END IF;
END //

DELIMITER ;
