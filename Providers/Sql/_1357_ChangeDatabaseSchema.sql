-- 1.3.57: payment methods and supplier orders for cost recoveries.
CREATE TABLE PaymentMethod (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    ExternalId INT NOT NULL DEFAULT 0,
    Name NVARCHAR(255),
    MethodTypeId INT NOT NULL DEFAULT 0,
    MethodTypeName NVARCHAR(255)
);
ALTER TABLE Task ADD IsSupplierOrder BIT NOT NULL DEFAULT 0;
