-- The Rows database for MariaDB, which stands in here for the service's SQL Server database.
-- The procedures read their arguments from the user variables that the service's argument text sets.

CREATE TABLE DispatchConfiguration (
    SyradexId INT NOT NULL,
    CityGridOffset INT NOT NULL DEFAULT 0,
    ServerBias INT NULL
);
INSERT INTO DispatchConfiguration (SyradexId, CityGridOffset, ServerBias) VALUES (1, 0, NULL);

CREATE TABLE PostalCodes (
    Zip VARCHAR(10) PRIMARY KEY,
    City VARCHAR(50) NOT NULL,
    State VARCHAR(50) NOT NULL,
    Latitude DOUBLE NOT NULL,
    Longitude DOUBLE NOT NULL,
    UtcOffset INT NOT NULL
);
INSERT INTO PostalCodes VALUES
    ('10001', 'New York', 'NY', 40.7506, -73.9972, -5),
    ('60601', 'Chicago', 'IL', 41.8858, -87.6181, -6),
    ('80202', 'Denver', 'CO', 39.7527, -104.9992, -7),
    ('90001', 'Los Angeles', 'CA', 33.9731, -118.2479, -8);

CREATE TABLE Customers (
    CustomerId INT PRIMARY KEY,
    Name VARCHAR(100) NOT NULL
);

CREATE TABLE InetUsers (
    UserId VARCHAR(50) PRIMARY KEY,
    Name VARCHAR(100),
    Email VARCHAR(100),
    Phone VARCHAR(30),
    CustomerId INT NOT NULL,
    SelectedCustomerId INT NOT NULL,
    PasswordHash CHAR(40) NOT NULL,
    ServerToken VARCHAR(64) NOT NULL DEFAULT '',
    CONSTRAINT FK_InetUsers_Customers FOREIGN KEY (CustomerId) REFERENCES Customers (CustomerId)
);

CREATE TABLE InetUserCustomers (
    UserId VARCHAR(50) NOT NULL REFERENCES InetUsers (UserId),
    CustomerId INT NOT NULL REFERENCES Customers (CustomerId),
    PRIMARY KEY (UserId, CustomerId)
);

CREATE TABLE AddressBook (
    AddressId INT AUTO_INCREMENT PRIMARY KEY,
    CustomerId INT NOT NULL REFERENCES Customers (CustomerId),
    Name VARCHAR(100),
    Address VARCHAR(100),
    Suite VARCHAR(50),
    City VARCHAR(50),
    State VARCHAR(50),
    Zip VARCHAR(10),
    Plus4 VARCHAR(10),
    Country VARCHAR(50),
    PhoneNumber VARCHAR(30),
    Barcode VARCHAR(50),
    OriginComments VARCHAR(255),
    DestinationComments VARCHAR(255)
);

CREATE TABLE ServiceTypes (
    ServiceTypeId INT PRIMARY KEY,
    Description VARCHAR(100) NOT NULL
);

CREATE TABLE OrderTypes (
    OrderTypeId INT PRIMARY KEY,
    Description VARCHAR(100) NOT NULL,
    ServiceTypeId INT NOT NULL REFERENCES ServiceTypes (ServiceTypeId)
);

CREATE TABLE CustomerOrderTypes (
    CustomerId INT NOT NULL REFERENCES Customers (CustomerId),
    OrderTypeId INT NOT NULL REFERENCES OrderTypes (OrderTypeId),
    PRIMARY KEY (CustomerId, OrderTypeId)
);

CREATE TABLE Orders (
    OrderId BIGINT AUTO_INCREMENT PRIMARY KEY,
    CustomerId INT NOT NULL REFERENCES Customers (CustomerId),
    UserId VARCHAR(50) NOT NULL,
    OrderTypeId INT NOT NULL REFERENCES OrderTypes (OrderTypeId),
    ServiceType VARCHAR(50),
    OriginName VARCHAR(100), OriginAddress VARCHAR(100), OriginSuite VARCHAR(50), OriginCity VARCHAR(50), OriginState VARCHAR(50),
    OriginZip VARCHAR(10), OriginPlus4 VARCHAR(10), OriginCountry VARCHAR(50), OriginPhoneNumber VARCHAR(30), OriginComments VARCHAR(255),
    DestinationName VARCHAR(100), DestinationAddress VARCHAR(100), DestinationSuite VARCHAR(50), DestinationCity VARCHAR(50), DestinationState VARCHAR(50),
    DestinationZip VARCHAR(10), DestinationPlus4 VARCHAR(10), DestinationCountry VARCHAR(50), DestinationPhoneNumber VARCHAR(30), DestinationComments VARCHAR(255),
    Pieces BIGINT, Weight BIGINT,
    Reference1 VARCHAR(100), Reference2 VARCHAR(100), BillOfLading VARCHAR(100), MasterBillOfLading VARCHAR(100),
    Manifest1 VARCHAR(100), Manifest2 VARCHAR(100), Manifest3 VARCHAR(100),
    ReadyTimeFrom DATETIME, ReadyTimeTo DATETIME, DueTimeFrom DATETIME, DueTimeTo DATETIME,
    BillingGroup VARCHAR(50),
    RemoteOrderId DOUBLE NOT NULL DEFAULT 0,
    RemoteWebServiceUri VARCHAR(255), RemoteEmailAddress VARCHAR(100), Caller VARCHAR(100), SpecialInstructions VARCHAR(1000),
    ParcelType INT, NotifyOnConfirmation TINYINT(1), NotifyOnPickUp TINYINT(1), NotifyOnDelivery TINYINT(1), Barcode2D VARCHAR(1000),
    Confirmed DATETIME, AtOrigin DATETIME, PickedUp DATETIME, ReceivedAtDock DATETIME, Received DATETIME, AtDestination DATETIME,
    Delivered DATETIME, Rejected DATETIME, VerifiedForBilling DATETIME,
    ScannedAtOrigin TINYINT(1) NOT NULL DEFAULT 0, ScannedAtDestination TINYINT(1) NOT NULL DEFAULT 0,
    ProofOfDeliveryName VARCHAR(100), ProofOfDeliveryComments VARCHAR(1000)
);

CREATE TABLE Parcels (
    ParcelId BIGINT AUTO_INCREMENT PRIMARY KEY,
    OrderId BIGINT NOT NULL REFERENCES Orders (OrderId),
    CustomerMasterParcelId VARCHAR(50), CustomerParcelId VARCHAR(50), CustomerReference1 VARCHAR(100), CustomerReference2 VARCHAR(100),
    Comment VARCHAR(255), Height INT, Width INT, Length INT, Weight INT, Reference VARCHAR(100)
);

CREATE TABLE ErrorAudit (
    ErrorAuditId BIGINT AUTO_INCREMENT PRIMARY KEY,
    Data MEDIUMTEXT,
    CustomerId BIGINT,
    AuditDate DATETIME,
    Processed INT,
    Errors INT,
    Source VARCHAR(50),
    HostAddress VARCHAR(50)
);

CREATE TABLE CustomProcedures (
    ProcedureID INT PRIMARY KEY,
    Type INT NOT NULL,
    UserID VARCHAR(50) NOT NULL,
    Description VARCHAR(100) NOT NULL
);

-- @PostalCode: the postal code's UTC offset less the server's, in hours, and the dispatch system's bias.
CREATE PROCEDURE spGetTimezoneOffsetByPostalCode()
    SELECT p.UtcOffset - TIMESTAMPDIFF(HOUR, UTC_TIMESTAMP(), NOW()) AS ServerOffset, d.ServerBias
    FROM PostalCodes p CROSS JOIN DispatchConfiguration d
    WHERE p.Zip = @PostalCode;

-- @Type, @UserID: the user's custom procedures of that type.
CREATE PROCEDURE spGetCustomProcedures()
    SELECT ProcedureID, Description FROM CustomProcedures
    WHERE Type = @Type AND UserID = @UserID
    ORDER BY ProcedureID;
