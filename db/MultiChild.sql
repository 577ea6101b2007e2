-- The MultiChild database for MariaDB, standing in for SQL Server: the tables and the stored
-- procedures that the business objects call. Safe to run again. A parameter hides a column of the
-- same name, so the columns are qualified wherever they share one.
CREATE TABLE IF NOT EXISTS Parent1 (Parent1ID INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(100));
CREATE TABLE IF NOT EXISTS Parent2 (Parent2ID INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(100));
CREATE TABLE IF NOT EXISTS Child (ChildID INT AUTO_INCREMENT PRIMARY KEY, ParentID INT NOT NULL, ParentNumber INT NOT NULL);

DELIMITER //

CREATE OR REPLACE PROCEDURE GetParent1(IN Parent1ID INT)
  SELECT p.Parent1ID, p.Name FROM Parent1 p WHERE p.Parent1ID = Parent1ID //

CREATE OR REPLACE PROCEDURE AddParent1(OUT Parent1ID INT, IN Name VARCHAR(100))
BEGIN
  INSERT INTO Parent1 (Name) VALUES (Name);
  SET Parent1ID = LAST_INSERT_ID();
END //

CREATE OR REPLACE PROCEDURE UpdateParent1(IN Parent1ID INT, IN Name VARCHAR(100))
  UPDATE Parent1 p SET p.Name = Name WHERE p.Parent1ID = Parent1ID //

CREATE OR REPLACE PROCEDURE DeleteParent1(IN Parent1ID INT)
BEGIN
  DELETE FROM Child WHERE ParentID = Parent1ID AND ParentNumber = 1;
  DELETE p FROM Parent1 p WHERE p.Parent1ID = Parent1ID;
END //

CREATE OR REPLACE PROCEDURE GetParent2(IN Parent2ID INT)
  SELECT p.Parent2ID, p.Name FROM Parent2 p WHERE p.Parent2ID = Parent2ID //

CREATE OR REPLACE PROCEDURE AddParent2(OUT Parent2ID INT, IN Name VARCHAR(100))
BEGIN
  INSERT INTO Parent2 (Name) VALUES (Name);
  SET Parent2ID = LAST_INSERT_ID();
END //

CREATE OR REPLACE PROCEDURE UpdateParent2(IN Parent2ID INT, IN Name VARCHAR(100))
  UPDATE Parent2 p SET p.Name = Name WHERE p.Parent2ID = Parent2ID //

CREATE OR REPLACE PROCEDURE DeleteParent2(IN Parent2ID INT)
BEGIN
  DELETE FROM Child WHERE ParentID = Parent2ID AND ParentNumber = 2;
  DELETE p FROM Parent2 p WHERE p.Parent2ID = Parent2ID;
END //

CREATE OR REPLACE PROCEDURE GetChildCollection(IN ParentID INT, IN ParentNumber INT)
  SELECT c.ChildID, c.ParentID, c.ParentNumber FROM Child c
  WHERE c.ParentID = ParentID AND c.ParentNumber = ParentNumber //

CREATE OR REPLACE PROCEDURE AddChild(IN ParentID INT, IN ParentNumber INT, OUT ChildID INT)
BEGIN
  INSERT INTO Child (ParentID, ParentNumber) VALUES (ParentID, ParentNumber);
  SET ChildID = LAST_INSERT_ID();
END //

-- A child has no column beside its keys, and Child_Update passes only ChildID: nothing to change.
CREATE OR REPLACE PROCEDURE UpdateChild(IN ChildID INT)
BEGIN
END //

CREATE OR REPLACE PROCEDURE DeleteChild(IN ChildID INT)
  DELETE c FROM Child c WHERE c.ChildID = ChildID //

DELIMITER ;
