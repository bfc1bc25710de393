-- Sample data for the stand-in company database (stubs/db/schema.sql), loaded by stubs/db/start.
-- Made up for trying every job of the app; dates are relative to CURDATE() so it stays current.
-- Tests make or reset the data they need themselves.
--
-- Accounts (id / password, group, department):
--   hong / 1234   일반    본사            any store; sales pickers list every store
--   kim  / 1234   매니저  강남점          locked to 강남점 (a store)
--   lee  / 1234   매니저  물류팀          not a store: login stops with "매장 정보 오류입니다..."
--   park / 1234   팀장    영업팀          sees the 주니 주문서 / 선출고 tiles
--   jung / 1234   매니저  가나상점_본점    department contains 본점: sees the order tiles
--   choi / 5678   일반    본사            check_pw 'TRUE', phone 010-1234-5678: must change the password
-- Warehouses: 본사_main (head office) and the stores 가나상점_본점, 강남점, 홍대점.
-- Products (prodcode, barcode, brand / 대분류):
--   SOLE-MG01 8801234560108  SOLE / 머그컵      SOLE-MG02 8801234560207  SOLE / 머그컵
--   SOLE-PL01 8801234560306  SOLE / 접시        SOLE-PL02 8801234560405  SOLE / 접시
--   MORI-TW01 8801234560504  MORI / 수건        MORI-TW02 8801234560603  MORI / 수건
--   MORI-CU01 8801234560702  MORI / 쿠션
--   TERRA-DF01 8801234560801 TERRA / 디퓨저 (event running today: 봄맞이 특가, 15,900)
--   TERRA-CD01 8801234560900 TERRA / 캔들       TERRA-CD02 8801234561006 TERRA / 캔들 (gb 'NO': discontinued)

INSERT INTO `0_app_init` (AppName, ServerName, Version, OTAURL, ExtStr) VALUES
('SelmeZa', '127.0.0.1', '1.0.0', 'https://example.com/selmeza.apk', '');

INSERT INTO c_store (sname, gb, sort) VALUES
('본사_main', 'YES', 0),
('가나상점_본점', 'YES', 1),
('강남점', 'YES', 2),
('홍대점', 'YES', 3);

INSERT INTO c_user (`user`, pw, phone, check_pw, cgroup, department, gb) VALUES
('hong', '1234', '010-1111-2222', 'FALSE', '일반',   '본사',          'YES'),
('kim',  '1234', '010-2222-3333', 'FALSE', '매니저', '강남점',        'YES'),
('lee',  '1234', '010-3333-4444', 'FALSE', '매니저', '물류팀',        'YES'),
('park', '1234', '010-4444-5555', 'FALSE', '팀장',   '영업팀',        'YES'),
('jung', '1234', '010-5555-6666', 'FALSE', '매니저', '가나상점_본점', 'YES'),
('choi', '5678', '010-1234-5678', 'TRUE',  '일반',   '본사',          'YES');

INSERT INTO c_product (prodcode, prodname, koreaname, barcode, shape, speccode, brand, maincategory, gb,
                       price, purchaseprice, mainprice, outletprice, companyname, incomecost) VALUES
('SOLE-MG01',  'Sole Mug White 350ml',   '솔레 머그 화이트 350ml', '8801234560108', 'SOLEMG01', 'SP-MG01', 'SOLE',  '머그컵', 'YES', 12000,  5000,  9900,  8000, '한빛도자기', 4800),
('SOLE-MG02',  'Sole Mug Blue 350ml',    '솔레 머그 블루 350ml',   '8801234560207', 'SOLEMG02', 'SP-MG02', 'SOLE',  '머그컵', 'YES', 12000,  5000,  9900,  8000, '한빛도자기', 4800),
('SOLE-PL01',  'Sole Plate 27cm',        '솔레 접시 27cm',         '8801234560306', 'SOLEPL01', 'SP-PL01', 'SOLE',  '접시',   'YES', 18000,  7000, 15900, 12000, '한빛도자기', 6900),
('SOLE-PL02',  'Sole Bowl 15cm',         '솔레 볼 15cm',           '8801234560405', 'SOLEPL02', 'SP-PL02', 'SOLE',  '접시',   'YES',  9000,  3500,  7900,  6000, '한빛도자기', 3400),
('MORI-TW01',  'Mori Face Towel 40x80',  '모리 세면타월 40x80',    '8801234560504', 'MORITW01', 'MR-TW01', 'MORI',  '수건',   'YES',  8000,  3000,  6900,  5000, '모리텍스',   2900),
('MORI-TW02',  'Mori Bath Towel 70x140', '모리 바스타월 70x140',   '8801234560603', 'MORITW02', 'MR-TW02', 'MORI',  '수건',   'YES', 22000,  9000, 19900, 15000, '모리텍스',   8800),
('MORI-CU01',  'Mori Cushion 45x45',     '모리 쿠션 45x45',        '8801234560702', 'MORICU01', 'MR-CU01', 'MORI',  '쿠션',   'YES', 29000, 11000, 25900, 20000, '모리텍스',  10800),
('TERRA-DF01', 'Terra Diffuser 200ml',   '테라 디퓨저 200ml',      '8801234560801', 'TERRADF01','TR-DF01', 'TERRA', '디퓨저', 'YES', 25000,  9000, 19900, 16000, '테라향',     8700),
('TERRA-CD01', 'Terra Candle Large',     '테라 캔들 대',           '8801234560900', 'TERRACD01','TR-CD01', 'TERRA', '캔들',   'YES', 32000, 12000, 27900, 22000, '테라향',    11500),
('TERRA-CD02', 'Terra Candle Old',       '테라 캔들 구형',         '8801234561006', 'TERRACD02','TR-CD02', 'TERRA', '캔들',   'NO',  28000, 10000, 23900, 18000, '테라향',     9800);

-- System stock per warehouse.
INSERT INTO c_stock (warehouse, prodcode, quantity) VALUES
('본사_main', 'SOLE-MG01', 120), ('본사_main', 'SOLE-MG02', 80), ('본사_main', 'SOLE-PL01', 60),
('본사_main', 'SOLE-PL02', 90),  ('본사_main', 'MORI-TW01', 200), ('본사_main', 'MORI-TW02', 75),
('본사_main', 'MORI-CU01', 40),  ('본사_main', 'TERRA-DF01', 55), ('본사_main', 'TERRA-CD01', 30),
('본사_main', 'TERRA-CD02', 2),
('가나상점_본점', 'SOLE-MG01', 15), ('가나상점_본점', 'SOLE-PL01', 8), ('가나상점_본점', 'MORI-TW01', 20),
('가나상점_본점', 'MORI-CU01', 5),  ('가나상점_본점', 'TERRA-DF01', 12), ('가나상점_본점', 'TERRA-CD01', 6),
('강남점', 'SOLE-MG01', 10), ('강남점', 'SOLE-MG02', 6), ('강남점', 'SOLE-PL01', 4), ('강남점', 'SOLE-PL02', 7),
('강남점', 'MORI-TW01', 12), ('강남점', 'MORI-TW02', 3), ('강남점', 'TERRA-DF01', 9), ('강남점', 'TERRA-CD01', 2),
('홍대점', 'SOLE-MG01', 7),  ('홍대점', 'SOLE-MG02', 9), ('홍대점', 'MORI-TW01', 8), ('홍대점', 'MORI-TW02', 5),
('홍대점', 'MORI-CU01', 3),  ('홍대점', 'TERRA-DF01', 4);

-- Events: TERRA-DF01 runs today; SOLE-MG01's ended last month.
INSERT INTO c_event (prodcode, eventname, eventprice, sdate, edate) VALUES
('TERRA-DF01', '봄맞이 특가', 15900, CURDATE() - INTERVAL 5 DAY, CURDATE() + INTERVAL 10 DAY),
('SOLE-MG01',  '머그 기획전', 7900, CURDATE() - INTERVAL 40 DAY, CURDATE() - INTERVAL 30 DAY);

-- Purchase costs on several dates.
INSERT INTO e_purchasecost (edate, prodcode, incomecost) VALUES
(CURDATE() - INTERVAL 90 DAY, 'SOLE-MG01', 4700), (CURDATE() - INTERVAL 45 DAY, 'SOLE-MG01', 4800),
(CURDATE() - INTERVAL 10 DAY, 'SOLE-MG01', 5000),
(CURDATE() - INTERVAL 60 DAY, 'SOLE-PL01', 6900), (CURDATE() - INTERVAL 20 DAY, 'SOLE-PL01', 7100),
(CURDATE() - INTERVAL 30 DAY, 'MORI-TW01', 2900), (CURDATE() - INTERVAL 5 DAY, 'MORI-TW01', 0),
(CURDATE() - INTERVAL 50 DAY, 'TERRA-DF01', 8500), (CURDATE() - INTERVAL 15 DAY, 'TERRA-DF01', 8700),
(CURDATE() - INTERVAL 25 DAY, 'TERRA-CD01', 11500);

-- Head office (ChatNi) locations and rack (RackNi) locations.
INSERT INTO c_location (prodcode, location, wdate) VALUES
('SOLE-MG01', 'A-01-01', NOW() - INTERVAL 30 DAY), ('SOLE-MG01', 'A-01-02', NOW() - INTERVAL 2 DAY),
('SOLE-MG02', 'A-01-03', NOW() - INTERVAL 20 DAY), ('SOLE-PL01', 'A-02-01', NOW() - INTERVAL 20 DAY),
('MORI-TW01', 'B-01-01', NOW() - INTERVAL 10 DAY), ('TERRA-DF01', 'C-03-02', NOW() - INTERVAL 5 DAY);

INSERT INTO c_rackni (barcode, location, quantity, worker, wdate) VALUES
('8801234560108', 'R1-01', 60, 'park', NOW() - INTERVAL 3 DAY),
('8801234560108', 'R1-02', 40, 'park', NOW() - INTERVAL 1 DAY),
('8801234560504', 'R2-05', 150, 'hong', NOW() - INTERVAL 4 DAY),
('8801234560801', 'R3-01', 50, 'hong', NOW() - INTERVAL 2 DAY);

-- Sales of the last 10 days (day 0 = today .. day 9): the stores' own sales (category 직영점) and
-- head office shipments to customers (warehouse 본사_main; 온라인 / 도매).
INSERT INTO e_salesstatus (edate, prodcode, quantity, esum, warehouse, sname, category, brand, maincategory)
SELECT CURDATE() - INTERVAL d.seq DAY, p.prodcode, x.q + (d.seq * 7 + LENGTH(x.sname)) % 4,
       (x.q + (d.seq * 7 + LENGTH(x.sname)) % 4) * p.mainprice, x.wh, x.sname, x.category, p.brand, p.maincategory
FROM seq_0_to_9 d
JOIN (SELECT '가나상점_본점' AS wh, '가나상점_본점' AS sname, '직영점' AS category, 'SOLE-MG01' AS prodcode, 2 AS q
      UNION ALL SELECT '가나상점_본점', '가나상점_본점', '직영점', 'TERRA-DF01', 1
      UNION ALL SELECT '강남점', '강남점', '직영점', 'SOLE-MG01', 1
      UNION ALL SELECT '강남점', '강남점', '직영점', 'MORI-TW01', 3
      UNION ALL SELECT '강남점', '강남점', '직영점', 'TERRA-CD01', 1
      UNION ALL SELECT '홍대점', '홍대점', '직영점', 'SOLE-MG02', 2
      UNION ALL SELECT '홍대점', '홍대점', '직영점', 'MORI-CU01', 1
      UNION ALL SELECT '본사_main', '온라인몰', '온라인', 'MORI-TW02', 4
      UNION ALL SELECT '본사_main', '온라인몰', '온라인', 'TERRA-DF01', 2
      UNION ALL SELECT '본사_main', '대한상사', '도매', 'SOLE-PL01', 10
      UNION ALL SELECT '본사_main', '대한상사', '도매', 'SOLE-PL02', 12) x
JOIN c_product p ON p.prodcode = x.prodcode
WHERE (d.seq + LENGTH(x.prodcode) + x.q) % 3 <> 0;

-- Counter lists: two entries per store and list (gb 1 주문서, 2 선출고, 3 카운트).
INSERT INTO b_counter (wdate, gb, warehouse, prodcode, quantity, worker, memo)
SELECT NOW() - INTERVAL g.seq HOUR - INTERVAL 1 DAY, g.seq, s.sname, 'SOLE-MG01', 5 * g.seq, 'park', '진열대 앞'
FROM seq_1_to_3 g JOIN c_store s ON s.sname <> '본사_main'
UNION ALL
SELECT NOW() - INTERVAL g.seq MINUTE, g.seq, s.sname, 'MORI-TW01', 2 + g.seq, 'kim', ''
FROM seq_1_to_3 g JOIN c_store s ON s.sname <> '본사_main';

-- Stocktake: a finished SOLE count at 강남점 a week ago (history), and today's open MORI / 수건
-- count at 홍대점 with a few counted entries (status 미완료).
INSERT INTO b_maincategorylist (wdate, warehouse, brand, maincategory, worker, end_gb) VALUES
(NOW() - INTERVAL 7 DAY, '강남점', 'SOLE', '머그컵', 'kim', 1),
(NOW() - INTERVAL 7 DAY, '강남점', 'SOLE', '접시',   'kim', 1),
(NOW(), '홍대점', 'MORI', '수건', 'park', 0);

INSERT INTO b_fix_q (wdate, warehouse, brand, prodcode, server_q, wh_q, reason, quantity, worker, end_gb) VALUES
(NOW() - INTERVAL 7 DAY, '강남점', 'SOLE', 'SOLE-MG01', 10, 10, '', 10, 'Server', 1),
(NOW() - INTERVAL 7 DAY, '강남점', 'SOLE', 'SOLE-MG02', 6, 5, '파손 1개', 5, 'kim', 1),
(NOW() - INTERVAL 7 DAY, '강남점', 'SOLE', 'SOLE-PL01', 4, 4, '', 4, 'Server', 1),
(NOW() - INTERVAL 7 DAY, '강남점', 'SOLE', 'SOLE-PL02', 7, 8, '입고 누락', 8, 'kim', 1);

INSERT INTO b_warehouse_q (wdate, warehouse, brand, prodcode, quantity, worker, end_gb) VALUES
(NOW(), '홍대점', 'MORI', 'MORI-TW01', 5, 'park', 0),
(NOW(), '홍대점', 'MORI', 'MORI-TW01', 3, 'hong', 0),
(NOW(), '홍대점', 'MORI', 'MORI-TW02', 4, 'park', 0);

-- A pending price tag request at 강남점.
INSERT INTO b_ptag (warehouse, gb, worker, barcode, str1, str2, price) VALUES
('강남점', 2, 'kim', '8801234560801', '봄맞이 특가',
 CONCAT(DATE_FORMAT(CURDATE() - INTERVAL 5 DAY, '%Y-%m-%d'), ' ~ ', DATE_FORMAT(CURDATE() + INTERVAL 10 DAY, '%Y-%m-%d')), 15900);
