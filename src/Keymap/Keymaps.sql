-- Keymaps.mdb: the keymaps, their mappings and the character types. The build makes the database
-- from this file. Rows of a keymap are exported by CharType, highest first: consonants before the
-- signs that combine with them.
CREATE TABLE Keymaps (ID INTEGER PRIMARY KEY, Name TEXT, FontName TEXT, RangeFrom INTEGER, RangeTo INTEGER,
	HelperKMap TEXT, KMapLanguage TEXT, Comments TEXT);
CREATE TABLE Mappings (KMapID INTEGER, FontChars TEXT, TransChars TEXT, CharType INTEGER);
CREATE TABLE CharTypes (ID INTEGER PRIMARY KEY, CharType TEXT);
INSERT INTO CharTypes VALUES (1, 'Vowel Before Consonant');
INSERT INTO CharTypes VALUES (2, 'Consonant Before Consonant');
INSERT INTO CharTypes VALUES (3, 'Vowel Sign');
INSERT INTO CharTypes VALUES (4, 'Vowel Letter');
INSERT INTO CharTypes VALUES (5, 'Other');
INSERT INTO CharTypes VALUES (6, 'Consonant');
INSERT INTO CharTypes VALUES (7, 'Half Consonant');
