-- The shop's database as this program uses it (Microsoft SQL Server, T-SQL).

CREATE TABLE settings (
    name nvarchar(50) NOT NULL PRIMARY KEY,
    value nvarchar(1024) NULL
)

CREATE TABLE invoice (
    id int IDENTITY(1, 1) PRIMARY KEY,
    invoice_number int NOT NULL,
    commit_date datetime NULL,
    price money NOT NULL DEFAULT 0,
    tax money NOT NULL DEFAULT 0,
    total money NOT NULL DEFAULT 0,
    payment_type int NOT NULL DEFAULT 0,
    paid bit NOT NULL DEFAULT 0,
    sales nvarchar(50) NULL,
    uploaded bit NOT NULL DEFAULT 0
)

CREATE TABLE sales (
    id int IDENTITY(1, 1) PRIMARY KEY,
    invoice_number int NOT NULL,
    code int NOT NULL,
    name nvarchar(255) NULL,
    cat nvarchar(50) NULL,
    s_cat nvarchar(50) NULL,
    ss_cat nvarchar(50) NULL,
    quantity int NOT NULL DEFAULT 1,
    supplier nvarchar(50) NULL,
    supplier_code nvarchar(50) NULL,
    supplier_price money NOT NULL DEFAULT 0,
    sales_total money NOT NULL DEFAULT 0,
    station_id int NOT NULL DEFAULT 0
)

CREATE TABLE tran_detail (
    id int NOT NULL PRIMARY KEY,
    payment_method int NOT NULL
)

CREATE TABLE tran_invoice (
    tran_id int NOT NULL,
    invoice_number int NOT NULL,
    amount_applied money NOT NULL DEFAULT 0
)

CREATE TABLE card (
    id int IDENTITY(1, 1) PRIMARY KEY,
    barcode nvarchar(50) NULL,
    name nvarchar(255) NULL,
    email nvarchar(255) NULL,
    phone nvarchar(50) NULL,
    points int NOT NULL DEFAULT 0
)

CREATE TABLE work_time (
    id int IDENTITY(1, 1) PRIMARY KEY,
    card_id int NOT NULL,
    record_time datetime NOT NULL,
    is_checkin bit NOT NULL DEFAULT 0,
    hours float NOT NULL DEFAULT 0,
    is_uploaded bit NOT NULL DEFAULT 0
)

CREATE TABLE code_relations (
    code int NOT NULL PRIMARY KEY,
    id nvarchar(50) NOT NULL,
    supplier nvarchar(50) NULL,
    supplier_code nvarchar(50) NULL,
    name nvarchar(255) NULL,
    name_cn nvarchar(255) NULL,
    cat nvarchar(50) NULL,
    s_cat nvarchar(50) NULL,
    ss_cat nvarchar(50) NULL,
    hot bit NOT NULL DEFAULT 0,
    skip bit NOT NULL DEFAULT 0,
    price1 money NOT NULL DEFAULT 0,
    brand nvarchar(50) NULL
)

CREATE TABLE product (
    code int NOT NULL PRIMARY KEY,
    supplier nvarchar(50) NULL,
    supplier_code nvarchar(50) NULL,
    name nvarchar(255) NULL,
    name_cn nvarchar(255) NULL,
    cat nvarchar(50) NULL,
    s_cat nvarchar(50) NULL,
    ss_cat nvarchar(50) NULL,
    brand nvarchar(50) NULL,
    price money NOT NULL DEFAULT 0
)

CREATE TABLE code_branch (
    code int NOT NULL,
    branch_id int NOT NULL,
    price1 money NOT NULL DEFAULT 0
)

CREATE TABLE catalog (
    cat nvarchar(50) NOT NULL,
    s_cat nvarchar(50) NULL
)

CREATE TABLE barcode (
    id int IDENTITY(1, 1) PRIMARY KEY,
    item_code int NOT NULL,
    item_qty int NOT NULL DEFAULT 1,
    barcode nvarchar(50) NOT NULL
)

CREATE TABLE sku (
    id int IDENTITY(1, 1) PRIMARY KEY,
    cat nvarchar(50) NULL,
    s_cat nvarchar(50) NULL,
    name nvarchar(255) NULL
)

CREATE TABLE sku_item (
    id int IDENTITY(1, 1) PRIMARY KEY,
    sku_id int NOT NULL,
    barcode nvarchar(50) NULL,
    others nvarchar(255) NULL,
    pinyin nvarchar(255) NULL,
    price money NOT NULL DEFAULT 0
)

CREATE TABLE code_extra (
    id int IDENTITY(1, 1) PRIMARY KEY,
    name nvarchar(255) NULL,
    is_special bit NOT NULL DEFAULT 0,
    seq int NOT NULL DEFAULT 0,
    is_mandatory bit NOT NULL DEFAULT 0
)

CREATE TABLE code_extra_option (
    id int IDENTITY(1, 1) PRIMARY KEY,
    extra_id int NOT NULL,
    name nvarchar(255) NULL,
    seq int NOT NULL DEFAULT 0
)

CREATE TABLE code_extra_data (
    id int IDENTITY(1, 1) PRIMARY KEY,
    code int NOT NULL,
    option_id int NOT NULL,
    price money NOT NULL DEFAULT 0,
    inactive bit NOT NULL DEFAULT 0,
    is_mandatory bit NOT NULL DEFAULT 0
)
