#!/usr/bin/env python3
"""Stand-in for the unit that the upgrade wizard upgrades: its serial console
on a pseudo-terminal and its streamer's web server. Not a model of real
hardware; it checks what it receives with its own code.

Usage:
    python3 stubs/device/unit.py [--port /dev/ttyUSB9] [--http-port 80]
                                 [--out DIR] [--refuse FW_DNLD] ...

It prints "ready" once the port symlink exists and the web server listens,
logs traffic on stderr, and stops when its parent process ends or on
SIGTERM/SIGINT.  Run the wizard with LD_PRELOAD=stubs/device/libptymodem.so
so that Mono can open the pseudo-terminal (see ptymodem.c).
"""
import argparse
import os
import pty
import re
import select
import signal
import sys
import threading
import time
import tty
import zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit

ADDR_BYTES = {'0': 2, '1': 2, '2': 3, '3': 4, '5': 2, '6': 3, '7': 4, '8': 3, '9': 2}
DATA_TYPES, END_TYPES = '123', '789'
CONFIRM_PAGE = '/1000/firmware_update/bl_confirm_download.asp'


def log(tag, text):
    text = ''.join(c if ' ' <= c < '\x7f' else '\\x%02x' % ord(c) for c in text)
    if len(text) > 80:
        text = text[:77] + '...'
    print('unit %s %s' % (tag, text), file=sys.stderr, flush=True)


def number(text):
    """Decimal digits only -> int, else None."""
    return int(text) if re.fullmatch(r'[0-9]+', text) else None


def parse_srec(line):
    """Check one S-record; return (type digit, data bytes) or None if bad."""
    if len(line) < 4 or line[0] != 'S' or line[1] not in ADDR_BYTES:
        return None
    if not re.fullmatch(r'(?:[0-9A-Fa-f]{2})+', line[2:]):
        return None
    raw = bytes.fromhex(line[2:])
    count, alen = raw[0], ADDR_BYTES[line[1]]
    if count != len(raw) - 1 or count < alen + 1:
        return None
    if (~sum(raw[:-1])) & 0xFF != raw[-1]:
        return None
    return line[1], raw[1 + alen:-1]


def save(out, name, data):
    if out:
        with open(os.path.join(out, name), 'wb') as f:
            f.write(data)
        log('*', 'wrote %s (%d bytes)' % (name, len(data)))


class Console:
    """The unit's serial console, fed with bytes read from the pty master."""

    def __init__(self, args, master):
        self.args, self.master = args, master
        self.version = args.version
        self.silent_until = None
        self.reset()

    def reset(self):
        self.buf = b''
        self.arm = None     # accepted ARM record lines, during an ARM upgrade
        self.pic = None     # accepted CD record lines, while in PIC mode
        self.dsp = None     # {'size': int or None, 'data': bytearray}

    def refused(self, word):
        return word in self.args.refuse

    def send(self, text, end='\r\n'):
        data = (text + end).encode('latin-1')
        while data:
            data = data[os.write(self.master, data):]
        log('>', text)

    def restart(self):
        self.reset()
        self.silent_until = time.monotonic() + self.args.restart_seconds
        log('*', 'restarting, silent for %s s' % self.args.restart_seconds)

    def tick(self):
        if self.silent_until is not None and time.monotonic() >= self.silent_until:
            self.silent_until = None
            self.buf = b''
            log('*', 'back (version %s)' % self.version)

    def feed(self, data):
        self.tick()
        if self.silent_until is not None:
            return
        self.buf += data
        while b'\n' in self.buf:
            line, self.buf = self.buf.split(b'\n', 1)
            line = line.decode('latin-1').rstrip('\r\n')
            log('<', line)
            if self.pic is not None:
                self.pic_line(line)
            else:
                self.command(line)

    def finish(self, name, lines):
        """A complete S-record image: save it and take the version from S0."""
        save(self.args.out, name, ''.join(l + '\n' for l in lines).encode('latin-1'))
        for line in lines:
            if line.startswith('S0'):
                version = parse_srec(line)[1].decode('latin-1').strip('\x00 ')
                if version:
                    self.version = version
        self.restart()

    def command(self, line):
        words = line.split()
        if not words or words[0] != '*NVM':
            return
        handler = getattr(self, 'nvm_' + (words[1] if len(words) > 1 else ''), None)
        if handler is None:
            self.send('#NVM ERROR: UNKNOWN COMMAND')
        else:
            handler(words[2:])

    def is_new(self, a, word):
        return a[:1] == ['NEW'] and a[1:] == [self.args.product] and not self.refused(word)

    # --- simple commands
    def nvm_PING(self, a):
        self.send('#NVM PING OK')

    def nvm_VERSION(self, a):
        self.send('#NVM VERSION %s %s' % (self.version, self.args.product))

    def nvm_GETIP(self, a):
        if self.args.no_getip:
            log('*', '(GETIP not answered)')
        else:
            self.send('#NVM GETIP ' + self.args.ip)

    def nvm_RS232PORT(self, a):
        self.send('#NVM RS232PORT OK' if a in (['ON'], ['OFF']) else '#NVM ERROR: UNKNOWN COMMAND')

    def nvm_GETSEDMPTYPE(self, a):
        self.send('#NVM GETSEDMPTYPE ' + self.args.sedmp)

    def nvm_REBOOT(self, a):
        self.send('#NVM REBOOT OK')
        self.restart()

    def nvm_FACTDEFAULT(self, a):
        self.send('#NVM FACTDEFAULT OK')
        self.restart()

    def nvm_AUDIVODEFAULT(self, a):
        self.send('#NVM AUDIVODEFAULT OK')
        self.restart()

    # --- ARM upgrade
    def nvm_FW_DNLD(self, a):
        if a[:1] == ['NEW']:
            ok = self.is_new(a, 'FW_DNLD')
            self.arm = [] if ok else None
            self.send('#NVM FW_ACK' if ok else '#NVM FW_NAK')
        elif self.arm is None:
            self.send('#NVM ERROR: NO UPGRADE')
        else:
            record = a[0] if len(a) == 1 else ''
            parsed = parse_srec(record)
            if parsed is None:
                self.send('#NVM FW_NAK')
            elif parsed[0] not in END_TYPES:
                self.arm.append(record)
                self.send('#NVM FW_ACK')
            elif any(l[1] in DATA_TYPES for l in self.arm):
                self.send('#NVM FW_PASS')
                self.finish('arm.srec', self.arm + [record])
            else:
                self.send('#NVM FW_FAIL')
                self.arm = None

    # --- CD (PIC) upgrade
    def nvm_PIC_DNLD(self, a):
        if a[:1] != ['NEW']:
            return self.send('#NVM ERROR: UNKNOWN COMMAND')
        self.send('#NVM PIC_DNLD ACK\xff\xff')
        ok = self.is_new(a, 'PIC_DNLD')
        self.send('1\xff\xff' if ok else '3')
        self.pic = [] if ok else None

    def pic_line(self, line):
        if line.startswith('*NVM'):
            self.pic = None
            return self.send('Q', end='')
        if not line:
            return
        idle = '\xff' * (len(self.pic) % 3)   # 0, 1 or 2 idle bytes first
        parsed = parse_srec(line)
        if parsed is None:
            return self.send(idle + 'P', end='')
        self.pic.append(line)
        self.send(idle + ':', end='')
        if parsed[0] in END_TYPES:
            self.finish('cd.srec', self.pic)

    # --- DSP upgrade (bootloader image and DSP image)
    def nvm_GETDSPBSLVER(self, a):
        self.send('#NVM GETDSPBSLVER ' + self.args.bootloader)

    def nvm_STARTDSPUPGRADE(self, a):
        ok = self.is_new(a, 'STARTDSPUPGRADE')
        self.dsp = {'size': None, 'data': bytearray()} if ok else None
        self.send('#NVM STARTDSPUPGRADE ' + ('OK' if ok else 'REFUSED'))

    def nvm_SETDSPCODESIZE(self, a):
        if self.dsp is None:
            self.send('#NVM ERROR: NO UPGRADE')
        elif len(a) == 1 and number(a[0]) is not None:
            self.dsp['size'] = number(a[0])
            self.send('#NVM SETDSPCODESIZE OK')
        else:
            self.send('#NVM SETDSPCODESIZE BAD')

    def nvm_UPLOADDSPCODE(self, a):
        d, ok = self.dsp, False
        if (d and d['size'] is not None and len(a) == 4 and not self.refused('UPLOADDSPCODE')
                and re.fullmatch(r'(?:[0-9A-Fa-f]{2})*', a[2])
                and None not in (number(a[0]), number(a[1]), number(a[3]))):
            offset, length, crc = number(a[0]), number(a[1]), number(a[3])
            chunk = bytes.fromhex(a[2])
            ok = (offset == len(d['data']) and len(chunk) == length
                  and zlib.crc32(chunk) == crc and offset + length <= d['size'])
        if not ok:
            return self.send('#NVM UPLOADDSPCODE BAD')
        d['data'] += chunk
        self.send('#NVM UPLOADDSPCODE OK')
        if len(d['data']) == d['size']:
            self.send('#NVM READYFORCOMMIT OK')

    def nvm_COMMITDSPCODE(self, a):
        d = self.dsp
        if not d or d['size'] is None or len(d['data']) != d['size']:
            return self.send('#NVM COMMITDSPCODE FAILED')
        save(self.args.out, 'dspboot.ldr' if d['data'][:4] == b'BoOt' else 'dsp.ldr', bytes(d['data']))
        self.dsp = None
        self.send('#NVM COMMITDSPCODE OK')


class Web:
    """State of the streamer's web server."""

    def __init__(self, args):
        self.args = args
        self.lock = threading.Lock()
        self.bootloader = False
        self.file = None
        self.percent = 0
        port = '' if args.http_port == 80 else ':%d' % args.http_port
        self.base = 'http://%s%s' % (args.ip, port)


def find_upload(body, content_type):
    """Content of the multipart part named appFirmware with a filename, or None."""
    m = re.search(r'boundary="?([^";]+)"?', content_type or '')
    if not m or not content_type.lower().startswith('multipart/form-data'):
        return None
    delimiter = b'\r\n--' + m.group(1).encode('latin-1')
    for part in (b'\r\n' + body).split(delimiter)[1:]:
        if part.startswith(b'--') or b'\r\n\r\n' not in part:
            continue
        head, content = part.split(b'\r\n\r\n', 1)
        for header in head.decode('latin-1').split('\r\n'):
            name, _, value = header.partition(':')
            if (name.strip().lower() == 'content-disposition'
                    and re.search(r'\bname="appFirmware"', value)
                    and re.search(r'\bfilename="[^"]*"', value)):
                return content
    return None


class Handler(BaseHTTPRequestHandler):
    web = None      # set by start_http
    timeout = 15

    def log_message(self, fmt, *args):
        log('H', fmt % args)

    def reply(self, code, body='', location=None):
        data = ('<html><body>%s</body></html>\n' % body).encode()
        self.send_response(code)
        if location:
            self.send_header('Location', self.web.base + location)
        self.send_header('Content-Type', 'text/html')
        self.send_header('Content-Length', str(len(data)))
        self.send_header('Connection', 'close')
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        web, path = self.web, urlsplit(self.path).path
        refused = 'UPDATE' in web.args.refuse
        with web.lock:
            if path == '/':
                self.reply(200, 'Streamer')
            elif path in ('/bl_index.asp', '/naimupdate.asp',
                          '/1000/firmware_update_prepare_indication.asp') and refused:
                self.reply(403, 'Forbidden')
            elif path == '/naimupdate.asp':
                self.reply(200, 'Update')
            elif path == '/1000/firmware_update_prepare_indication.asp':
                web.bootloader = True
                self.reply(200, 'Entering bootloader')
            elif path in ('/bl_index.asp', '/1000/bl_firmware_update.asp') and web.bootloader:
                self.reply(200, 'Bootloader')
            elif path == CONFIRM_PAGE and web.file is not None:
                self.reply(200, 'Confirm download of %d bytes' % len(web.file))
            elif (path == '/goform/formDownloadConfirmationHandler' and web.file is not None
                  and CONFIRM_PAGE in (self.headers.get('Referer') or '')):
                web.percent = 0
                self.reply(302, 'Burning', '/1000/firmware_update/bl_flash_burn_status.asp')
            elif path == '/1000/firmware_update/bl_flash_burn_status.asp':
                before = web.percent
                web.percent = min(before + 25, 40 if web.args.stall_install else 100)
                if web.percent == 100 and before < 100 and web.file is not None:
                    save(web.args.out, 'streamer.bcd', web.file)
                    web.file, web.bootloader = None, False
                self.reply(200, '<table><tr><td>%d%%  completed.</td></tr></table>' % web.percent)
            else:
                self.reply(404, 'Not found')

    def do_POST(self):
        web, path = self.web, urlsplit(self.path).path
        with web.lock:
            if path != '/goform/formPostHandler' or not web.bootloader:
                return self.reply(404, 'Not found')
        length = number(self.headers.get('Content-Length', '').strip())
        try:
            body = self.rfile.read(length) if length is not None else b''
        except OSError:
            body = b''
        if length is None or len(body) < length:
            return self.reply(400, 'Bad request')
        content = find_upload(body, self.headers.get('Content-Type'))
        if content is None:
            return self.reply(400, 'No appFirmware file')
        if 'POST' in web.args.refuse:
            return self.reply(403, 'Forbidden')
        with web.lock:
            web.file = content
        log('*', 'received %d bytes of streamer firmware' % len(content))
        self.reply(302, 'Uploaded', CONFIRM_PAGE)


def start_http(args):
    Handler.web = Web(args)
    server = ThreadingHTTPServer((args.ip, args.http_port), Handler)
    threading.Thread(target=server.serve_forever, daemon=True).start()
    return server


def parse_args():
    p = argparse.ArgumentParser(description='Stand-in for the unit (serial console + web server).')
    p.add_argument('--port', default='/dev/ttyUSB9', help='symlink to create for the pty')
    p.add_argument('--product', default='UNITI')
    p.add_argument('--version', default='3.1.7')
    p.add_argument('--no-getip', action='store_true', help='never answer *NVM GETIP')
    p.add_argument('--ip', default='127.0.0.1', help='address reported and served on')
    p.add_argument('--http-port', type=int, default=80)
    p.add_argument('--bootloader', default='2.0.0', help='DSP bootloader version')
    p.add_argument('--sedmp', default='SEDMP1', help='streamer type')
    p.add_argument('--out', help='folder for received images')
    p.add_argument('--restart-seconds', type=float, default=3)
    p.add_argument('--refuse', action='append', default=[], metavar='WORD',
                   help='FW_DNLD, PIC_DNLD, STARTDSPUPGRADE, UPLOADDSPCODE, UPDATE or POST')
    p.add_argument('--stall-install', action='store_true', help='install never passes 40%%')
    return p.parse_args()


def main():
    args = parse_args()
    if args.out:
        os.makedirs(args.out, exist_ok=True)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    signal.signal(signal.SIGINT, lambda *_: sys.exit(0))
    parent = os.getppid()
    master, slave = pty.openpty()   # slave stays open: no EIO when the wizard reopens
    tty.setraw(slave)
    target = os.ttyname(slave)
    if os.path.islink(args.port):
        os.unlink(args.port)
    os.symlink(target, args.port)
    try:
        server = start_http(args)
        console = Console(args, master)
        log('*', '%s -> %s, http on %s:%d' % (args.port, target, args.ip, args.http_port))
        print('ready', flush=True)
        while os.getppid() == parent:
            if select.select([master], [], [], 0.5)[0]:
                console.feed(os.read(master, 4096))
            console.tick()
        log('*', 'parent gone, stopping')
        server.server_close()
    finally:
        if os.path.islink(args.port) and os.readlink(args.port) == target:
            os.unlink(args.port)


if __name__ == '__main__':
    main()
