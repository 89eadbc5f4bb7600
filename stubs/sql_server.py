#!/usr/bin/env python3
"""Stand-in for SQL Server, which can't be had here: a TDS 7.4 endpoint on 127.0.0.1 that hands each
statement to SQLite. It takes the T-SQL forms that the plug-in and its host send, and no more.

    python3 stubs/sql_server.py --port 14330 --data DIR [--load D=SCRIPT ...]

The login's database D is the SQLite file DIR/D.db, attached as dbo. --load makes DIR/D.db anew from a
SQLite script. --port 0 takes a free port; the port is printed once the server listens."""
import argparse, datetime, decimal, itertools, os, re, socketserver, sqlite3, struct, sys, uuid

# First word of a declared type: the kind of value sent, and SQL Server's system_type_id.
KINDS = {'int': ('int', 56), 'bigint': ('bigint', 127), 'bit': ('bit', 104), 'float': ('float', 62),
	'datetime': ('datetime', 61), 'uniqueidentifier': ('guid', 36), 'varbinary': ('binary', 165),
	'rowversion': ('binary', 189), 'timestamp': ('binary', 189), 'decimal': ('decimal', 106),
	'nvarchar': ('str', 231), 'time': ('time', 41), 'datetimeoffset': ('datetimeoffset', 43)}
TYPE_INFO = {'int': b'\x26\x04', 'bigint': b'\x26\x08', 'bit': b'\x68\x01', 'float': b'\x6d\x08',
	'datetime': b'\x6f\x08', 'guid': b'\x24\x10', 'binary': b'\xa5\x40\x1f',
	'str': b'\xe7\x40\x1f\x09\x04\xd0\x00\x34', 'time': b'\x29\x07', 'datetimeoffset': b'\x2b\x07'}
LITERAL = r"'(?:[^']|'')*'"
SPIDS = itertools.count(51)


def first_word(decl):
	return re.match(r'\w*', decl or '')[0].lower()


def b_varchar(s):
	return bytes([len(s)]) + s.encode('utf-16le')


def done(status, count=None):
	return struct.pack('<BHHQ', 0xFD, status | (0x10 if count is not None else 0), 0, count or 0)


def error(message):
	body = struct.pack('<iBBH', 50000, 1, 16, len(message)) + message.encode('utf-16le')
	body += b_varchar('sql_server.py') + b_varchar('') + struct.pack('<i', 1)
	return b'\xaa' + struct.pack('<H', len(body)) + body


def kind_of(decl, values):
	"""The declared type's kind; for an expression, the kind of its values."""
	if first_word(decl) in KINDS:
		kind = KINDS[first_word(decl)][0]
		return kind, int(re.search(r',\s*(\d+)', decl)[1]) if kind == 'decimal' and ',' in decl else 0
	known = [v for v in values if v is not None]
	kind = {int: 'int', float: 'float', bytes: 'binary'}.get(type(known[0]) if known else str, 'str')
	if kind == 'int' and any(not -2**31 <= v < 2**31 for v in known):
		kind = 'bigint'
	return kind, 0


def ticks(t):
	"""A time of day in 100 ns units, in the 5 bytes of a time(7)."""
	return ((t.hour * 3600 + t.minute * 60 + t.second) * 10**7 + t.microsecond * 10).to_bytes(5, 'little')


def value(kind, scale, v):
	if kind in ('binary', 'str'):
		if v is None:
			return b'\xff\xff'
		data = v if kind == 'binary' else str(v).encode('utf-16le')
		return struct.pack('<H', len(data)) + data
	if v is None:
		return b'\0'
	if kind in ('int', 'bigint'):
		data = struct.pack('<i' if kind == 'int' else '<q', v)
	elif kind == 'bit':
		data = bytes([v != 0])
	elif kind == 'float':
		data = struct.pack('<d', v)
	elif kind == 'guid':
		data = uuid.UUID(v).bytes_le
	elif kind == 'datetime':
		span = datetime.datetime.fromisoformat(v) - datetime.datetime(1900, 1, 1)
		data = struct.pack('<iI', span.days, round((span.seconds + span.microseconds / 1e6) * 300))
	elif kind == 'time':
		data = ticks(datetime.time.fromisoformat(v))
	elif kind == 'datetimeoffset':
		local = datetime.datetime.fromisoformat(v)
		utc = local.astimezone(datetime.timezone.utc)
		data = ticks(utc) + (utc.date() - datetime.date(1, 1, 1)).days.to_bytes(3, 'little')
		data += struct.pack('<h', local.utcoffset() // datetime.timedelta(minutes=1))
	else:
		n = int(decimal.Decimal(str(v)).scaleb(scale).to_integral_value())
		data = bytes([n >= 0]) + abs(n).to_bytes(16, 'little')
	return bytes([len(data)]) + data


def unquote(literal):
	return literal[1:-1].replace("''", "'")


class Session:
	def __init__(self, path, spid):
		self.path, self.spid = path, spid
		self.open()

	def open(self):
		"""A new session: no temp tables, NOEXEC off."""
		self.db = sqlite3.connect(':memory:', isolation_level=None, check_same_thread=False)
		self.db.execute('ATTACH ? AS dbo', (self.path,))
		self.db.create_function('OBJECT_ID', 1, self.object_id)
		self.db.create_function('TYPE_ID', 1, lambda decl: KINDS.get(first_word(decl), (None, 0))[1])
		self.db.execute('CREATE TEMP VIEW "#sys_columns" AS SELECT m.rowid AS object_id, c.name AS name, '
			"TYPE_ID(c.type) AS system_type_id FROM dbo.sqlite_master m JOIN pragma_table_info(m.name, 'dbo') c "
			"WHERE m.type = 'table'")
		self.noexec = False

	def object_id(self, name):
		parts = [p.strip('[]"') for p in re.findall(r'\[[^\]]*\]|"[^"]*"|[^.]+', name or '')]
		if not parts or len(parts) > 1 and parts[-2].lower() != 'dbo':
			return None
		row = self.db.execute("SELECT rowid FROM dbo.sqlite_master WHERE type = 'table' AND name = ? COLLATE NOCASE",
			(parts[-1],)).fetchone()
		return row and row[0]

	def statements(self, sql, params=None):
		"""Each statement of a batch in SQLite's words, with its parameters."""
		literals = []
		def keep(m):
			literals.append(m[0])
			return '\0%d\0' % (len(literals) - 1)
		text = re.sub(LITERAL, keep, sql)
		text = re.sub(r'(?<!\w)N(?=\0)', '', text)
		text = re.sub(r'#(\w+)', r'"#\1"', text)
		text = re.sub(r'@@SPID\b', str(self.spid), text, flags=re.I)
		text = re.sub(r'\bsys\s*\.\s*columns\b', '"#sys_columns"', text, flags=re.I)
		restore = lambda s: re.sub(r'\0(\d+)\0', lambda m: literals[int(m[1])], s).strip()
		for statement in text.split(';'):
			m = re.match(r'\s*EXEC(?:UTE)?\s+sp_executesql\s+\0(\d+)\0(.*)', statement, re.I | re.S)
			if m:
				inner = {name: unquote(restore(v)) if v.startswith('\0') else None if v.upper() == 'NULL' else
					float(v) if '.' in v else int(v)
					for name, v in re.findall(r'@(\w+)\s*=\s*(\0\d+\0|[-\w.]+)', m[2])}
				yield from self.statements(unquote(literals[int(m[1])]), inner)
			elif statement.strip():
				yield restore(statement), params or {}

	def columns(self, sql):
		"""Names and declared types of a query's columns, as a view over it gives them."""
		self.db.execute('CREATE TEMP VIEW "#columns" AS ' + sql)
		try:
			return [(row[1], row[2]) for row in self.db.execute('PRAGMA table_info("#columns")')]
		finally:
			self.db.execute('DROP VIEW "#columns"')

	def run(self, sql, params):
		"""One statement: the tokens of its result set, if any, and its row count, if any."""
		m = re.fullmatch(r'SET\s+NOEXEC\s+(ON|OFF)', sql, re.I)
		if m:
			self.noexec = m[1].upper() == 'ON'
			return b'', None
		if self.noexec:
			self.db.execute('EXPLAIN ' + sql, params)
			return b'', None
		m = re.fullmatch(r'SELECT\s+(.*?)\s+INTO\s+("#\w+")\s+(FROM\b.*)', sql, re.I | re.S)
		if m:
			source = 'SELECT %s %s' % (m[1], m[3])
			columns = ', '.join('"%s" %s' % (name.replace('"', '""'), decl) for name, decl in self.columns(source))
			self.db.execute('CREATE TEMP TABLE %s (%s)' % (m[2], columns))
			return b'', self.db.execute('INSERT INTO %s %s' % (m[2], source), params).rowcount
		cursor = self.db.execute(sql, params)
		if cursor.description is None:
			return b'', cursor.rowcount if cursor.rowcount >= 0 else None
		rows = cursor.fetchall()
		try:
			decls = [decl for _, decl in self.columns(sql)]
		except sqlite3.Error:
			decls = [''] * len(cursor.description)
		kinds = [kind_of(decls[i], [row[i] for row in rows]) for i in range(len(decls))]
		tokens = b'\x81' + struct.pack('<H', len(kinds))
		for (kind, scale), column in zip(kinds, cursor.description):
			info = bytes([0x6a, 17, 38, scale]) if kind == 'decimal' else TYPE_INFO[kind]
			tokens += struct.pack('<IH', 0, 1) + info + b_varchar(column[0])
		for row in rows:
			tokens += b'\xd1' + b''.join(value(kind, scale, v) for (kind, scale), v in zip(kinds, row))
		return tokens, len(rows)

	def batch(self, sql):
		"""A batch's statements in order; the first error ends it."""
		results = []
		try:
			for statement, params in self.statements(sql):
				results.append(self.run(statement, params))
		except (sqlite3.Error, ValueError, OverflowError) as e:
			return b''.join(t + done(1, n) for t, n in results) + error(str(e)) + done(2)
		return b''.join(t + done(int(i < len(results) - 1), n) for i, (t, n) in enumerate(results)) or done(0)


class Handler(socketserver.BaseRequestHandler):
	def receive(self, count):
		data = b''
		while len(data) < count:
			chunk = self.request.recv(count - len(data))
			if not chunk:
				raise EOFError
			data += chunk
		return data

	def send(self, data):
		for i in range(0, len(data), 4088):
			chunk = data[i:i + 4088]
			last = i + 4088 >= len(data)
			self.request.sendall(struct.pack('>BBHHBB', 4, last, len(chunk) + 8, self.spid, 1, 0) + chunk)

	def handle(self):
		self.spid = next(SPIDS)
		session = None
		try:
			while True:
				header = self.receive(8)
				kind, reset, data = header[0], header[1] & 0x08, b''
				while True:
					data += self.receive(struct.unpack('>H', header[2:4])[0] - 8)
					if header[1] & 0x01:
						break
					header = self.receive(8)
				if kind == 0x12:  # PRELOGIN: VERSION, and ENCRYPTION 2 (not supported)
					self.send(b'\x00\x00\x0b\x00\x06\x01\x00\x11\x00\x01\xff' + bytes([16, 0, 0, 0, 0, 0, 2]))
				elif kind == 0x10:  # LOGIN7: the database's name at offset 68
					offset, length = struct.unpack_from('<HH', data, 68)
					database = data[offset:offset + 2 * length].decode('utf-16le') or 'master'
					session = Session(os.path.join(self.server.data, database + '.db'), self.spid)
					ack = b'\x01\x74\x00\x00\x04' + b_varchar('sql_server.py') + bytes([16, 0, 0, 0])
					self.send(b'\xad' + struct.pack('<H', len(ack)) + ack + done(0))
				elif kind == 0x01:  # SQL_BATCH: ALL_HEADERS, then the text
					if reset:
						session.open()
					self.send(session.batch(data[struct.unpack_from('<I', data)[0]:].decode('utf-16le')))
		except (EOFError, ConnectionError):
			pass


def main():
	parser = argparse.ArgumentParser(description=__doc__, formatter_class=argparse.RawDescriptionHelpFormatter)
	parser.add_argument('--port', type=int, default=14330)
	parser.add_argument('--data', required=True)
	parser.add_argument('--load', action='append', default=[], metavar='D=SCRIPT')
	args = parser.parse_args()
	os.makedirs(args.data, exist_ok=True)
	for load in args.load:
		database, script = load.split('=', 1)
		path = os.path.join(args.data, database + '.db')
		if os.path.exists(path):
			os.remove(path)
		with open(script, encoding='utf-8') as f, sqlite3.connect(path) as db:
			db.executescript(f.read())
	socketserver.ThreadingTCPServer.allow_reuse_address = True
	socketserver.ThreadingTCPServer.daemon_threads = True
	server = socketserver.ThreadingTCPServer(('127.0.0.1', args.port), Handler)
	server.data = args.data
	print('listening on 127.0.0.1:%d' % server.server_address[1], flush=True)
	server.serve_forever()


if __name__ == '__main__':
	main()
