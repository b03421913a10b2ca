-- Sample database for the clustering library: documents in three topics (astronomy, cooking,
-- football) and one with no indexed terms, the term index in schema termdb, and the result table
-- in schema clustering. Loading it again resets the sample.
SET client_min_messages = warning;
DROP TABLE IF EXISTS documents;
DROP SCHEMA IF EXISTS termdb CASCADE;
DROP SCHEMA IF EXISTS clustering CASCADE;

CREATE TABLE documents (id int PRIMARY KEY, title text NOT NULL);
CREATE SCHEMA termdb;
CREATE TABLE termdb.terms (term_id int PRIMARY KEY, phrase text NOT NULL);
CREATE TABLE termdb.doc_terms (doc_id int NOT NULL, term_id int NOT NULL REFERENCES termdb.terms, freq int NOT NULL);
CREATE SCHEMA clustering;
CREATE TABLE clustering.results (task_name text NOT NULL, data bytea NOT NULL);

INSERT INTO documents VALUES
(1, 'Choosing a first telescope'),
(2, 'Galaxies and their planets'),
(3, 'Planets inside a nebula'),
(4, 'Tracking orbits across the galaxy'),
(5, 'A butter recipe for the oven'),
(6, 'Kitchen dough recipes'),
(7, 'Baking dough in a wood-fired oven'),
(8, 'A garlic butter sauce'),
(9, 'A striker''s penalty'),
(10, 'Coaching a league-winning side'),
(11, 'Referees in a packed stadium'),
(12, 'A last-minute goal'),
(13, 'Untitled note');

INSERT INTO termdb.terms VALUES
(1, 'telescope'), (2, 'galaxy'), (3, 'star'), (4, 'orbit'), (5, 'planet'), (6, 'nebula'), (7, 'comet'), (8, 'observatory'),
(11, 'recipe'), (12, 'oven'), (13, 'flour'), (14, 'butter'), (15, 'dough'), (16, 'sauce'), (17, 'garlic'), (18, 'kitchen'),
(21, 'goal'), (22, 'striker'), (23, 'referee'), (24, 'league'), (25, 'penalty'), (26, 'stadium'), (27, 'midfield'), (28, 'coach'),
(31, 'season'), (32, 'history');

INSERT INTO termdb.doc_terms VALUES
(1, 1, 5), (1, 2, 2), (1, 5, 2), (1, 3, 1), (1, 4, 1), (1, 8, 1), (1, 32, 1),
(2, 2, 5), (2, 5, 5), (2, 4, 3), (2, 8, 3), (2, 1, 2), (2, 6, 1),
(3, 5, 4), (3, 6, 3), (3, 1, 2), (3, 2, 2), (3, 7, 2), (3, 4, 1),
(4, 2, 5), (4, 4, 5), (4, 1, 4), (4, 6, 4), (4, 3, 3), (4, 5, 2),
(5, 11, 4), (5, 14, 4), (5, 12, 3), (5, 15, 2), (5, 18, 2), (5, 13, 1), (5, 31, 1),
(6, 11, 5), (6, 18, 5), (6, 15, 4), (6, 17, 2), (6, 13, 1), (6, 16, 1), (6, 32, 1),
(7, 12, 5), (7, 15, 4), (7, 18, 4), (7, 13, 1), (7, 16, 1), (7, 17, 1),
(8, 14, 4), (8, 17, 4), (8, 18, 4), (8, 15, 3), (8, 16, 3), (8, 11, 1),
(9, 22, 5), (9, 25, 5), (9, 28, 5), (9, 24, 4), (9, 27, 4), (9, 21, 1), (9, 31, 1),
(10, 22, 5), (10, 24, 5), (10, 28, 5), (10, 26, 3), (10, 23, 2), (10, 21, 1),
(11, 23, 5), (11, 27, 5), (11, 26, 4), (11, 24, 1), (11, 25, 1), (11, 28, 1), (11, 32, 1),
(12, 21, 5), (12, 28, 5), (12, 26, 4), (12, 24, 2), (12, 27, 2), (12, 23, 1);
