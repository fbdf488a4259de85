# Stand-in for the download server statics.downloads.example: serves the folder of stand-in
# packages beside this file over HTTPS on 127.0.0.1:443, with the certificate $1 and key $2.
import functools, http.server, os, ssl, sys

pasta = os.path.join(os.path.dirname(os.path.abspath(__file__)), "statics.downloads.example")
servidor = http.server.ThreadingHTTPServer(("127.0.0.1", 443), functools.partial(http.server.SimpleHTTPRequestHandler, directory=pasta))
contexto = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
contexto.load_cert_chain(sys.argv[1], sys.argv[2])
servidor.socket = contexto.wrap_socket(servidor.socket, server_side=True)
servidor.serve_forever()
