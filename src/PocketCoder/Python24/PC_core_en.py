# The Python core of PocketCoder: the program starts it (Itf_Modul.startPython) and sends it, one
# message per connection, the modules to load, run and stop, their input and the data for them;
# it runs each module's generated code (py__<name>.py, class PCModule) and sends the modules'
# output, input requests, data and errors to the program, one message per connection.
# A message is the opcode, each parameter as <length>.<text>, then the data (ExeCom/PythonConfig,
# PythonEncoder, PythonDecoder). PC_core_de.py runs this core with German messages.
import queue
import socket
import sys
import threading
import traceback

INTERN = ('localhost', 60001)  # InternIP, InternPort: the program sends here
PROGRAM = ('localhost', 49999)  # PythonPort: the program listens here

LOAD, RUN, STOP, DATA, STDIN, STDINREQ, LOG, STDOUT, PICKLE = '123456789'
# the messages from the program and their number of parameters
PARAMETERS = {LOAD: 1, RUN: 1, STOP: 1, DATA: 2, STDIN: 1}
# LFW_Manager.LogLevel
USER_MESSAGE, ERROR_MESSAGE = 1, 2

MESSAGES = {
    'corrupted': 'Python core: received corrupted data: %r',
    'parameters': 'Python core: received a wrong number of parameters: %r',
    'unknown': 'Python core: unknown module %s',
    'failed': 'Module %s failed: %s',
}

outbox = queue.Queue()
modules = {}


def tell(opcode, data, *parameters):
    outbox.put(opcode + ''.join('%d.%s' % (len(p), p) for p in parameters) + data)


def sender():
    # One message at a time, each after the program has handled the one before (it closes the
    # connection then), so that the program gets them in order.
    while True:
        message = outbox.get()
        try:
            connection = socket.create_connection(PROGRAM)
            connection.sendall(message.encode('ascii', 'replace'))
            connection.shutdown(socket.SHUT_WR)
            connection.recv(1)
            connection.close()
        except OSError:
            pass


class Stopped(Exception):
    pass


class Module:
    def __init__(self, name, path):
        self.name = name
        self.path = path
        self.stopped = False
        self.answered = threading.Event()
        names = {'output': self.output, 'input': self.input, 'send': self.send, 'log': self.log}
        try:
            exec(compile(open(path.replace('\\', '/'), 'rb').read(), path, 'exec'), names)
            self.code = names['PCModule']()
        except Exception as e:
            raise ValueError(self.failed(e))

    def start(self, method, *arguments):
        threading.Thread(target=self.run, args=(method,) + arguments, daemon=True).start()

    def run(self, method, *arguments):
        sys.settrace(self.trace)
        try:
            method(*arguments)
        except Stopped:
            pass
        except Exception as e:
            tell(LOG, self.failed(e), str(ERROR_MESSAGE))

    def failed(self, e):
        return MESSAGES['failed'] % (self.name, traceback.format_exception_only(type(e), e)[-1].strip())

    def trace(self, frame, event, argument):
        # ends the module at its next line once it is stopped; the core's own code is not traced
        if frame.f_code.co_filename != self.path:
            return None
        if self.stopped:
            raise Stopped()
        return self.trace

    def stop(self):
        self.stopped = True
        self.answered.set()

    def output(self, value):
        for line in str(value).split('\n'):
            tell(STDOUT, line, self.name)

    def input(self, prompt):
        self.answered.clear()
        tell(STDINREQ, str(prompt), self.name)
        self.answered.wait()
        if self.stopped:
            raise Stopped()
        return self.answer

    def send(self, receiver, data):
        # text goes as it is; any other value as its Python literal
        if isinstance(data, str):
            tell(DATA, data, receiver, self.name)
        else:
            tell(PICKLE, repr(data), receiver, self.name)

    def log(self, text):
        tell(LOG, str(text), str(USER_MESSAGE))


def parse(message):
    opcode, rest, parameters = message[:1], message[1:], []
    if opcode not in PARAMETERS:
        raise ValueError(MESSAGES['corrupted'] % message)
    for _ in range(PARAMETERS[opcode]):
        length, dot, rest = rest.partition('.')
        if not dot or not length.isdigit():
            raise ValueError(MESSAGES['parameters'] % message)
        if int(length) > len(rest):
            raise ValueError(MESSAGES['corrupted'] % message)
        parameters.append(rest[:int(length)])
        rest = rest[int(length):]
    return opcode, parameters, rest


def handle(message):
    opcode, parameters, data = parse(message)
    name = parameters[0]
    if opcode == LOAD:
        if name in modules:
            modules[name].stop()
        modules[name] = Module(name, data)
        return
    if name not in modules:
        raise ValueError(MESSAGES['unknown'] % name)
    module = modules[name]
    if opcode == RUN:
        module.start(module.code.main)
    elif opcode == STOP:
        module.stop()
        del modules[name]
    elif opcode == DATA:
        module.start(module.code.receive, parameters[1], data)
    else:
        module.answer = data
        module.answered.set()


def serve():
    threading.Thread(target=sender, daemon=True).start()
    server = socket.create_server(INTERN)
    while True:
        connection = server.accept()[0]
        message = b''
        chunk = connection.recv(4096)
        while chunk:
            message += chunk
            chunk = connection.recv(4096)
        connection.close()
        try:
            handle(message.decode('ascii', 'replace'))
        except Exception as e:
            tell(LOG, str(e), str(ERROR_MESSAGE))


if __name__ == '__main__':
    serve()
