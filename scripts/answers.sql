-- The stored procedure that Save to SQL Server Database calls in the tests and the example:
-- it keeps the answers it is given and returns the new row's id.
CREATE TABLE IF NOT EXISTS answers
(
    id serial PRIMARY KEY,
    name text,
    answer_file text
);

CREATE OR REPLACE FUNCTION save_answers(name text, answers text) RETURNS integer AS $$
    INSERT INTO answers (name, answer_file) VALUES (save_answers.name, save_answers.answers) RETURNING id;
$$ LANGUAGE sql;
