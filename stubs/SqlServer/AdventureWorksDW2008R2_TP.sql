CREATE TABLE DimCustomer (CustomerKey INTEGER PRIMARY KEY, FirstName TEXT, LastName TEXT, BirthDate TEXT, EmailAddress TEXT);
CREATE TABLE FactInternetSales (CustomerKey INTEGER REFERENCES DimCustomer, OrderQuantity INTEGER, UnitPrice REAL, SalesAmount REAL);

INSERT INTO DimCustomer VALUES
  (11000, 'Jon', 'Yang', '1966-04-08', 'jon24@adventure-works.com'),
  (11001, 'Eugene', 'Huang', '1965-05-14', 'eugene10@adventure-works.com'),
  (11002, 'Ruben', 'Torres', '1965-08-12', 'ruben35@adventure-works.com');

INSERT INTO FactInternetSales VALUES
  (11000, 1, 3399.99, 3399.99),
  (11000, 1, 2319.99, 2319.99),
  (11001, 2, 34.99, 69.98),
  (11002, 1, 3374.99, 3374.99);
