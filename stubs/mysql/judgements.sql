-- Stand-in for the vendor's judgement server: the tables and columns that TALROMEX reads, with a
-- few invented sample rows. Loaded by load.sh into the database that
-- AppConstants.MySqlConnectionString names.

DROP TABLE IF EXISTS tblcase, tbljudgement, tbljudgementtext, tblcitation, tblact, admin_registration_keys;

CREATE TABLE tblcase (
    case_id          INT PRIMARY KEY,
    judgement_id     INT NOT NULL,
    case_number      VARCHAR(100),
    case_topic       TEXT,
    applicant_name   VARCHAR(255),
    respondent_name  VARCHAR(255),
    advocate_appered VARCHAR(255),
    judges           VARCHAR(255),
    court            VARCHAR(255),
    case_ref         VARCHAR(255),
    case_ref_type    VARCHAR(50),
    case_law         TEXT,
    case_type        VARCHAR(100),
    bench_type       VARCHAR(50),
    YearOfCase       VARCHAR(4),
    case_date        DATE,
    LongNote         TEXT,
    ModifiedDate     DATETIME
);

CREATE TABLE tbljudgement (
    judgement_id   INT PRIMARY KEY,
    judgement_desc LONGTEXT
);

CREATE TABLE tbljudgementtext (
    JudgementID   INT PRIMARY KEY,
    JudgementText LONGTEXT,
    HeadNote      TEXT
);

CREATE TABLE tblcitation (
    citation_id    INT PRIMARY KEY,
    citation_title VARCHAR(255),
    volume_no      VARCHAR(20),
    page_no        VARCHAR(20),
    year           VARCHAR(4),
    judgement_id   INT
);

CREATE TABLE tblact (
    act_id    INT PRIMARY KEY,
    act_Title VARCHAR(255)
);

CREATE TABLE admin_registration_keys (
    id               INT AUTO_INCREMENT PRIMARY KEY,
    client_name      VARCHAR(255),
    agent_name       VARCHAR(255),
    address          VARCHAR(255),
    mobile           VARCHAR(20),
    city             VARCHAR(100),
    state            VARCHAR(100),
    machine_id       VARCHAR(64),
    registration_key VARCHAR(64),
    key_type         VARCHAR(20),
    created_at       DATETIME,
    expiry_date      DATETIME
);

INSERT INTO tblcase VALUES
(1, 101, 'CRA/112/2019', 'Bail - Delay in trial - Personal liberty',
 'Ramesh Patil', 'State of Maharashtra', 'A. K. Deshmukh', 'S. R. Kulkarni, J.', 'Bombay High Court',
 '2020 (2) MH L J 345', 'MHLJ', 'Code of Criminal Procedure, 1973 - Section 439', 'Criminal Appeal', 'Single',
 '2019', '2020-03-14', 'Prolonged incarceration without trial entitles the accused to bail.', '2024-01-10 10:00:00'),
(2, 102, 'WP/4410/2018', 'Land acquisition - Compensation - Market value',
 'Sunita Jadhav', 'Collector, Pune', 'M. V. Joshi', 'P. N. Rao, J.; K. S. Menon, J.', 'Bombay High Court',
 '2019 (4) MH L J 78', 'MHLJ', 'Right to Fair Compensation Act, 2013 - Section 26', 'Writ Petition', 'Division',
 '2018', '2019-07-22', 'Market value must follow comparable sale instances of the village.', '2024-02-15 12:30:00'),
(3, 103, 'CA/981/2016', 'Negligence - Motor accident - Just compensation',
 'Anita Sharma', 'United Insurance Co. Ltd.', 'R. S. Iyer', 'V. Gupta, J.; H. Reddy, J.', 'Supreme Court of India',
 '2017 (1) SCC 512', 'SCC', 'Motor Vehicles Act, 1988 - Section 166', 'Civil Appeal', 'Division',
 '2016', '2017-01-18', NULL, '2024-03-20 09:15:00'),
(4, 104, 'FA/207/2015', 'Tenancy - Eviction - Bona fide requirement',
 'Vilas Kamble', 'Prakash Shetty', 'N. D. Pawar', 'S. R. Kulkarni, J.', 'Bombay High Court',
 '2016 (3) MH L J 901', 'MHLJ', 'Maharashtra Rent Control Act, 1999 - Section 16', 'First Appeal', 'Single',
 '2015', '2016-09-05', NULL, '2024-04-02 16:45:00');

INSERT INTO tbljudgement VALUES
(101, '{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Times New Roman;}}\\f0\\fs24 {\\b Ramesh Patil v. State of Maharashtra}\\par The appellant has remained in custody for four years while the trial has not begun. Personal liberty under Article 21 cannot be curtailed by an indefinite delay in trial.\\par Bail granted on furnishing a personal bond.\\par}'),
(102, '{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Times New Roman;}}\\f0\\fs24 {\\b Sunita Jadhav v. Collector, Pune}\\par The market value of the acquired land was fixed without regard to the sale instances of the same village. The award is set aside and the Collector shall determine compensation afresh.\\par}'),
(103, '{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Times New Roman;}}\\f0\\fs24 {\\b Anita Sharma v. United Insurance Co. Ltd.}\\par The Tribunal applied a wrong multiplier. Just compensation for the dependants of the deceased is enhanced, with interest at nine per cent.\\par}'),
(104, '');

INSERT INTO tbljudgementtext VALUES
(101, 'The appellant has remained in custody for four years while the trial has not begun. Personal liberty under Article 21 cannot be curtailed by an indefinite delay in trial. Bail granted on furnishing a personal bond.',
 'Bail - Article 21 - Undertrial custody of four years - Delay in trial not attributable to accused - Bail granted.'),
(102, 'The market value of the acquired land was fixed without regard to the sale instances of the same village. The award is set aside and the Collector shall determine compensation afresh.',
 'Land acquisition - Market value - Comparable sale instances ignored - Award set aside.'),
(103, 'The Tribunal applied a wrong multiplier. Just compensation for the dependants of the deceased is enhanced, with interest at nine per cent.',
 'Motor accident - Negligence - Multiplier - Just compensation enhanced.'),
(104, 'The landlord proved a bona fide requirement of the premises for his son''s business. The decree of eviction is confirmed and the tenant is granted six months to vacate.',
 'Rent control - Eviction - Bona fide requirement of landlord proved - Decree confirmed.');

INSERT INTO tblcitation VALUES
(1, 'MH L J ... Maharashtra Law Journal', '2', '345', '2020', 101),
(2, 'MH L J ... Maharashtra Law Journal', '4', '78', '2019', 102),
(3, 'SCC ... Supreme Court Cases', '1', '512', '2017', 103),
(4, 'MH L J ... Maharashtra Law Journal', '3', '901', '2016', 104);

INSERT INTO tblact VALUES
(1, 'Code of Criminal Procedure, 1973'),
(2, 'Indian Penal Code, 1860'),
(3, 'Motor Vehicles Act, 1988'),
(4, 'Maharashtra Rent Control Act, 1999');

INSERT INTO admin_registration_keys
    (client_name, agent_name, address, mobile, city, state, machine_id, registration_key, key_type, created_at, expiry_date)
VALUES
    ('Sample Advocate', 'Sample Agent', '12 Court Road', '9876543210', 'Pune', 'Maharashtra',
     'TALROMEX-0000-0000-0000-0000', 'SAMPL-EKEY0-00000-00000', 'Demo', '2026-01-01 00:00:00', '2026-01-03 00:00:00');
