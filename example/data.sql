-- The example database: numeric values of a few tags and the ON/OFF states of two pumps, over 1 December 2026.
CREATE TABLE Measures (Tag TEXT, Time TEXT, Value REAL);
INSERT INTO Measures VALUES
    ('Flow', '2026-12-01 06:00:00', 12.5),
    ('Flow', '2026-12-01 12:00:00', 14.25),
    ('Flow', '2026-12-01 18:00:00', 11),
    ('Pressure', '2026-12-01 06:00:00', 3.2),
    ('Pressure', '2026-12-01 12:00:00', 3.4),
    ('Level', '2026-12-01 06:00:00', 71),
    ('Level', '2026-12-01 18:00:00', 68.5),
    ('Flow', '2026-12-02 06:00:00', 13);

CREATE TABLE States (Tag TEXT, Time TEXT, State TEXT);
INSERT INTO States VALUES
    ('Pump1', '2026-12-01 05:00:00', 'ON'),
    ('Pump1', '2026-12-01 21:00:00', 'OFF'),
    ('Pump2', '2026-12-01 08:00:00', 'OFF'),
    ('Pump2', '2026-12-01 10:30:00', 'ON'),
    ('Pump1', '2026-12-02 05:00:00', 'ON');
