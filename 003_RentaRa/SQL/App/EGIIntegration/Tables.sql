-- Tables of the Saudi e-invoicing (Upgrade SQL Files, SaudiService).
-- Each table is its own batch: a table that is there already is passed over.

CREATE TABLE [dbo].[ZATCA_SETTING] (
    [ID] [int] NULL, [GENERATE_CERTIFICATE] [int] NULL, [ENVIRONMENT] [int] NULL, [IS_HOTEL] [int] NULL,
    [BASE_URL] [nvarchar](500) NULL, [OTP] [nvarchar](50) NULL,
    [COMMON_NAME] [nvarchar](250) NULL, [SERIAL_NUMBER] [nvarchar](250) NULL, [ORGANIZATION_IDENTIFIER] [nvarchar](50) NULL,
    [ORGANIZATION_UNIT_NAME] [nvarchar](250) NULL, [ORGANIZATION_NAME] [nvarchar](250) NULL, [COUNTRY_NAME] [nvarchar](10) NULL,
    [INVOICE_TYPE] [nvarchar](10) NULL, [LOCATION_ADDRESS] [nvarchar](250) NULL, [INDUSTRY_BUSINESS_CATEGORY] [nvarchar](250) NULL,
    [CRN] [nvarchar](50) NULL, [STREET_NAME] [nvarchar](250) NULL, [BUILDING_NUMBER] [nvarchar](20) NULL,
    [CITY_SUBDIVISION_NAME] [nvarchar](250) NULL, [CITY_NAME] [nvarchar](250) NULL, [POSTAL_ZONE] [nvarchar](20) NULL
);
GO

CREATE TABLE [dbo].[ZATCA_EGS_DETAILS] (
    [REQUEST_ID] [nvarchar](100) NULL, [PIH_Content] [nvarchar](100) NULL, [LAST_ICV] [int] NULL,
    [PRIVATE_KEY] [nvarchar](max) NULL, [BINARY_SECURITY_TOKEN] [nvarchar](max) NULL, [SECRET] [nvarchar](250) NULL
);
GO
