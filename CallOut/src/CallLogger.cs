/*
 * Implements a small FTP client over raw sockets. A control connection in cmdSocket carries text
 * commands and three-digit replies, and passive-mode data sockets carry listings and file
 * contents. Each public operation connects on demand, sends commands through sendCommand and
 * checks the reply code that readResponse leaves in response_code and response. Transfers follow a
 * fixed order: open a data socket with PASV, send the transfer command, move the data until the
 * data socket closes, close it, then read the completion reply. The receive buffer, the last reply
 * and the connection flag are shared by all these steps, so one instance serves one sequence of
 * calls at a time.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;


public sealed class CallLogger {
    /// <summary>
    /// Chunk size for socket reads and for text uploads; it is also the size of rspArray.
    /// </summary>
    private static int BLOCK_SIZE = 512;
    private string remote_host;
    private string remote_path;
    private string remote_user;
    private string remote_pass;
    /// <summary>
    /// Accumulates raw reply text during readLine and data text during ListDirectory, then holds
    /// the last final reply line.
    /// </summary>
    private string response_string;
    private int remote_port;
    /// <summary>
    /// Byte count of the latest receive or read, shared by readLine and the download and upload
    /// loops.
    /// </summary>
    private int bytes;
    private Socket cmdSocket;
    private int response_code;
    private bool verbose;
    private bool connected;
    /// <summary>
    /// Last final reply line, such as "550 No such file"; Substring(4) yields the text after the
    /// code and its space, which is the message used in every IOException.
    /// </summary>
    private string response;
    /// <summary>
    /// Single buffer reused for control replies and data transfers alike.
    /// </summary>
    private byte[] rspArray = new byte[BLOCK_SIZE];
    private Encoding enc = Encoding.ASCII;

    public CallLogger() {
        remote_host = "127.0.0.1";
        remote_path = "/";
        remote_user = "Anonymous";
        // Defaults describe an anonymous login to the local host on port 21, the standard FTP
        // control port.
        remote_pass = "root@127.0.0.1";
        remote_port = 21; //21
        verbose = false;
        connected = false;
    }


    public string GetHost() {
        return this.remote_host;
    }

    public void SetHost(string host) {
        this.remote_host = host;
    }


    public int GetPort() {
        return this.remote_port;
    }

    public void SetPort(int port) {
        this.remote_port = port;
    }


    public string GetRemoteDirectory() {
        return this.remote_path;
    }

    public void SetRemoteDirectory(string path) {
        this.remote_path = path;
    }


    public string GetUserName() {
        return this.remote_user;
    }

    public void SetUserName(string user) {
        this.remote_user = user;
    }


    public string GetPassword() {
        return this.remote_pass;
    }

    public void SetPassword(string pass) {
        this.remote_pass = pass;
    }


    /// <summary>
    /// Returns the raw listing lines; splitting on '\n' leaves a trailing '\r' on each line and an
    /// empty last element when the listing ends with a newline.
    /// </summary>
    public string[] ListDirectory(string strDirList) {
        if (!connected)
            Connect();

        // PASV must come before LIST so that the server's data connection is already waiting.
        Socket cSocket = createDataSocket();

        sendCommand("LIST " + strDirList);
        // 150 and 125 are the preliminary replies announcing that the data connection is opening
        // or already open.
        if (response_code != 150 && response_code != 125) {
            throw (new IOException(response.Substring(4)));
        }

        response_string = string.Empty;
        int iBytes;
        do {
            // Receive returns 0 once the server closes the data connection, which marks the end of
            // the listing.
            iBytes = cSocket.Receive(rspArray, rspArray.Length, SocketFlags.None);
            response_string += enc.GetString(rspArray, 0, iBytes);
        } while (iBytes > 0);

        char[] seperator = { '\n' };
        string[] strArray = response_string.Split(seperator);

        cSocket.Close();

        // The completion reply, 226, only arrives after the data transfer, so it is read after the
        // data socket is closed.
        readResponse();
        if (response_code != 226) {
            throw (new IOException(response.Substring(4)));
        }

        return (strArray);
    }


    public long GetFileSize(string strFileName) {
        if (!connected)
            Connect();

        long iFileSize = 0;
        // A 213 reply carries the size after the code, so "213 1024" yields 1024.
        if (sendCommand("SIZE " + strFileName) == 213)
            iFileSize = Int64.Parse(response.Substring(4));
        else
            throw new IOException(response.Substring(4));
        return (iFileSize);
    }


    public void Connect() {
        cmdSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        // The host name is resolved and only the first returned address is tried.
        IPEndPoint ep = new IPEndPoint(Dns.Resolve(remote_host).AddressList[0], remote_port);
        try {
            cmdSocket.Connect(ep);
        } catch (Exception) {
            throw new IOException("Couldn't connect to remote server");
        }

        // The server speaks first: a 220 greeting must be read before any command is sent.
        readResponse();
        if (response_code != 220) {
            Disconnect();
            throw new IOException(response.Substring(4));
        }

        int iResponseCode = sendCommand("USER " + remote_user);
        // 230 means logged in without a password, and 331 means a password is required; any other
        // code ends the login.
        if (iResponseCode != 331 && iResponseCode != 230) {
            cleanup();
            throw new IOException(response.Substring(4));
        }

        if (iResponseCode != 230) {
            iResponseCode = sendCommand("PASS " + remote_pass);
            // 202 is accepted as well, because it means no password was needed.
            if (iResponseCode != 230 && iResponseCode != 202) {
                cleanup();
                throw new IOException(response.Substring(4));
            }
        }

        // The flag is set before ChangeDirectory, because ChangeDirectory calls Connect again
        // while this flag is still false.
        connected = true;

        // Moves to the configured remote path, so a reconnect returns to the last directory that
        // CWD accepted.
        ChangeDirectory(remote_path);
    }


    public void SetBinaryMode(bool iMode) {
        // "A" selects ASCII transfers and "I" selects image (binary) transfers; the server
        // confirms with 200.
        string strMode = "A";
        if (iMode)
            strMode = "I";
        if (sendCommand("TYPE " + strMode) != 200) {
            throw new IOException(response.Substring(4));
        }
    }


    public void DownloadFile(string iRemFilename) {
        DownloadFileToResumable(iRemFilename, string.Empty, false);
    }

    public void ResumeDownloadFile(string iRemFilename, bool blnResume) {
        DownloadFileToResumable(iRemFilename, string.Empty, blnResume);
    }

    public void DownloadFileTo(string iRemFilename, string strLocFilename) {
        DownloadFileToResumable(iRemFilename, strLocFilename, false);
    }

    public void DownloadFileToResumable(string iRemFilename, string strLocFilename, bool blnResume) {
        if (!connected)
            Connect();

        SetBinaryMode(true);

        // An empty local name saves the file under the remote name in the current local directory.
        if (strLocFilename.Equals(string.Empty))
            strLocFilename = iRemFilename;

        FileStream output;
        // The file is created first so that FileMode.Open, used when resuming, does not fail on a
        // missing file.
        if (!File.Exists(strLocFilename))
            File.Create(strLocFilename).Close();
        output = new FileStream(strLocFilename, blnResume ? FileMode.Open : FileMode.Create);

        Socket cSocket = createDataSocket();

        long lngRestartSize = 0;
        if (blnResume) {
            lngRestartSize = output.Length;
            // REST asks the server to start at the given byte offset and is only sent when local
            // data exists; 350 means the offset was accepted.
            if (lngRestartSize > 0 && sendCommand("REST " + lngRestartSize) != 350) {
                // not supported  continue and download file in normal mode
                lngRestartSize = 0;
            }

            if (lngRestartSize > 0) {
                // Writing resumes at the end of the existing data; for example, a 1000-byte local
                // file sends "REST 1000" and the incoming bytes are written from offset 1000.
                output.Seek(lngRestartSize, SeekOrigin.Begin);
            }
        }


        int iCode;
        iCode = sendCommand("RETR " + iRemFilename);
        if (iCode != 150 && iCode != 125) {
            throw new IOException(response.Substring(4));
        }

        do {
            bytes = cSocket.Receive(rspArray, rspArray.Length, SocketFlags.None);
            output.Write(rspArray, 0, bytes);
        } while (bytes > 0);

        output.Close();

        if (cSocket.Connected)
            cSocket.Close();

        iCode = readResponse();
        // Both 226 and 250 count as successful completion.
        if (iCode != 226 && iCode != 250) {
            throw new IOException(response.Substring(4));
        }
    }


    public void UploadFile(string iFileName) {
        UploadFileResumable(iFileName, false);
    }


    public void UploadFileResumable(string strFileName, bool blnResume) {
        if (!connected)
            Connect();

        // The data socket is opened before the resume check, so SIZE and REST travel on the
        // control connection while the passive connection is already established.
        Socket cSocket = createDataSocket();

        long lngRestartSize = 0;
        if (blnResume) {
            try {
                // The transfer type is only set to binary when resuming is requested; otherwise
                // the server's current type applies.
                SetBinaryMode(true);
                // The remote name is the bare file name, so "C:\\data\\a.txt" is checked and
                // stored as "a.txt" in the current remote directory; any failure means a full
                // upload from offset 0.
                lngRestartSize = GetFileSize(Path.GetFileName(strFileName));
            } catch (Exception) {
                lngRestartSize = 0;
            }
        }

        if (lngRestartSize > 0) {
            sendCommand("REST " + lngRestartSize);
            if (response_code != 350) {
                // not supported  continue and upload file in normal mode
                lngRestartSize = 0;
            }
        }

        sendCommand("STOR " + Path.GetFileName(strFileName));
        if (response_code != 125 && response_code != 150) {
            throw new IOException(response.Substring(4));
        }

        FileStream input = new FileStream(strFileName, FileMode.Open);

        if (lngRestartSize != 0)
            input.Seek(lngRestartSize, SeekOrigin.Begin);

        // The file is sent in chunks of up to 512 bytes until Read returns 0 at end of file.
        while ((bytes = input.Read(rspArray, 0, rspArray.Length)) > 0) {
            cSocket.Send(rspArray, bytes, SocketFlags.None);
        }

        input.Close();

        if (cSocket.Connected) {
            // Closing the data socket tells the server that the upload is complete, and only then
            // does the server send its final reply.
            cSocket.Close();
        }
        readResponse();
        if ((response_code != 226) && (response_code != 250)) {
            throw new IOException(response.Substring(4));
        }
    }


    /// <summary>
    /// Uploads a string as an ASCII file; the remote size is used as a character index, which
    /// matches because ASCII uses one byte per character.
    /// </summary>
    public void UploadText(string strFileContents, string strFileName, bool blnResume) {
        if (!connected)
            Connect();

        Socket cSocket = createDataSocket();

        long lngRestartSize = 0;
        if (blnResume) {
            try {
                SetBinaryMode(true);
                lngRestartSize = GetFileSize(strFileName);
            } catch (Exception) {
                lngRestartSize = 0;
            }
        }

        if (lngRestartSize > 0) {
            sendCommand("REST " + lngRestartSize);
            if (response_code != 350) {
                // not supported  continue and upload file in normal mode
                lngRestartSize = 0;
            }
        }

        sendCommand("STOR " + strFileName);
        if (response_code != 125 && response_code != 150) {
            throw new IOException(response.Substring(4));
        }

        int iBytesToSend;
        long lngPos = lngRestartSize;
        // The string is sent in chunks of up to BLOCK_SIZE characters; for example, 1200
        // characters with no resume go out as 512, 512 and 176, and a restart offset of 1000 sends
        // one chunk of 200.
        while (lngPos < strFileContents.Length) {
            iBytesToSend = strFileContents.Length - (int)lngPos;
            if (iBytesToSend > BLOCK_SIZE)
                iBytesToSend = BLOCK_SIZE;
            String strContent = strFileContents.Substring((int)lngPos, iBytesToSend);
            lngPos += iBytesToSend;
            // Characters outside ASCII become '?' in the bytes that are sent.
            byte[] bytes = ToAsciiBytes(strContent);
            cSocket.Send(bytes, iBytesToSend, SocketFlags.None);
        }

        if (cSocket.Connected) {
            cSocket.Close();
        }
        readResponse();
        if (response_code != 226 && response_code != 250) {
            throw new IOException(response.Substring(4));
        }
    }


    public void RemoveDirectory(string strDirName) {
        if (!connected) {
            Connect();
        }

        sendCommand("RMD " + strDirName);
        if (response_code != 250)
            throw new IOException(response.Substring(4));
    }


    public void MakeDirectory(string strDirName) {
        if (!connected) {
            Connect();
        }

        sendCommand("MKD " + strDirName);
        // MKD normally answers 257; 250 is accepted as well.
        if (response_code != 257 && response_code != 250)
            throw new IOException(response.Substring(4));
    }


    public void RenameFile(string strOldFileName, string strNewFileName) {
        if (!connected) {
            Connect();
        }

        // A rename takes two steps: RNFR must get 350 before RNTO is sent.
        sendCommand("RNFR " + strOldFileName);
        if (response_code != 350)
            throw new IOException(response.Substring(4));

        sendCommand("RNTO " + strNewFileName);
        if (response_code != 250)
            throw new IOException(response.Substring(4));
    }


    public void DeleteFile(string strFileName) {
        if (!connected) {
            Connect();
        }

        sendCommand("DELE " + strFileName);
        if (response_code != 250)
            throw new IOException(response.Substring(4));
    }


    public void ChangeDirectory(string strDierName) {
        // An empty name does nothing; this also lets Connect skip CWD when the remote path is
        // empty.
        if (strDierName.Equals(string.Empty))
            return;

        if (!connected) {
            Connect();
        }

        sendCommand("CWD " + strDierName);
        if (response_code != 250) {
            throw new IOException(response.Substring(4));
        }

        // The path is stored only after 250, so a later reconnect goes back to this directory.
        remote_path = strDierName;
    }


    public void Disconnect() {
        if (cmdSocket != null) {
            // QUIT is only sent while a control socket exists; cleanup then resets the state so
            // the next operation reconnects.
            sendCommand("QUIT");
        }
        cleanup();
    }


    public bool IsMultiLine() {
        return this.verbose;
    }

    public void SetMultiLine(bool multiLine) {
        this.verbose = multiLine;
    }


    private int readResponse() {
        // readLine appends to response_string, so it is cleared before each reply is read.
        response_string = string.Empty;
        response = readLine();
        // The first three characters of the final line are the numeric reply code.
        response_code = Int32.Parse(response.Substring(0, 3));

        return response_code;
    }


    private void cleanup() {
        if (cmdSocket != null) {
            cmdSocket.Close();
            cmdSocket = null;
        }

        connected = false;
    }


    private string readLine() {
        do {
            // Reading continues while a receive fills the whole 512-byte buffer, since that
            // suggests more reply text is waiting.
            bytes = cmdSocket.Receive(rspArray, rspArray.Length, SocketFlags.None);
            response_string += enc.GetString(rspArray, 0, bytes);
        } while (bytes >= rspArray.Length);

        char[] seperator = { '\n' };
        string[] strArray = response_string.Split(seperator);

        if (response_string.Length > 2) {
            // A reply ending in CRLF leaves an empty last element, so the last real line is second
            // from the end; "220-Hi\r\n220 Ready\r\n" gives "220 Ready\r".
            response_string = strArray[strArray.Length - 2];
        } else {
            response_string = strArray[0];
        }

        // A space after the code marks the final line of a reply, while "-" marks a continuation
        // line, so the method keeps reading until the final line arrives.
        if (!response_string.Substring(3, 1).Equals(" ")) {
            response_string = string.Empty;
            return readLine();
        }

        return response_string;
    }


    private int sendCommand(string strCommand) {
        // Carriage returns and line feeds are removed so that an argument cannot split into a
        // second command line; CRLF is then added as the terminator.
        strCommand = strCommand.Replace("\r", string.Empty).Replace("\n", string.Empty);
        Byte[] bytes = System.Text.Encoding.ASCII.GetBytes((strCommand + "\r\n").ToCharArray());
        cmdSocket.Send(bytes, bytes.Length, SocketFlags.None);
        return readResponse();
    }


    private Socket createDataSocket() {
        // PASV makes the server listen for the data connection; the reply lists six numbers, four
        // for the address and two for the port, inside parentheses.
        sendCommand("PASV");
        if (response_code != 227) {
            throw new IOException(response.Substring(4));
        }

        int openParen = response.IndexOf('(');
        int closeParen = response.IndexOf(')');
        if (openParen < 0 || closeParen <= openParen) {
            throw new IOException("Malformed PASV reply: " + response);
        }
        string ipData = response.Substring(openParen + 1, closeParen - openParen - 1);

        int[] parts = new int[6];

        int len = ipData.Length;
        int partCount = 0;
        string buf = string.Empty;

        // Digits build up in buf, and a comma or the last character closes the current number;
        // spaces, signs and empty fields cause an IOException.
        for (int i = 0; i < len; i++) {
            char ch = System.Char.Parse(ipData.Substring(i, 1));
            if (Char.IsDigit(ch))
                buf += ch.ToString();
            else if (ch != ',') {
                throw new IOException("Malformed PASV reply: " + response);
            }

            if (ch == ',' || i + 1 == len) {
                if (partCount >= parts.Length) {
                    throw new IOException("Malformed PASV reply: " + response);
                }
                int value;
                try {
                    value = Int32.Parse(buf);
                    buf = string.Empty;
                } catch (Exception) {
                    throw new IOException("Malformed PASV reply: " + response);
                }
                if (value < 0 || value > 255) {
                    throw new IOException("Malformed PASV reply: " + response);
                }
                parts[partCount++] = value;
            }
        }

        if (partCount != parts.Length) {
            throw new IOException("Malformed PASV reply: " + response);
        }

        // The last two numbers form the port as high byte times 256 plus low byte; for example, 4
        // and 1 give 1025, and 0,0 is rejected.
        int port = (parts[4] << 8) + parts[5];
        if (port <= 0) {
            throw new IOException("Malformed PASV reply: " + response);
        }

        // The data connection goes to the same host as the control connection.
        IPAddress serverAddress = ((IPEndPoint)cmdSocket.RemoteEndPoint).Address;

        Socket dataSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        IPEndPoint ep = new IPEndPoint(serverAddress, port);
        try {
            dataSocket.Connect(ep);
        } catch (Exception) {
            throw new IOException("Can't connect to remote server");
        }

        return dataSocket;
    }


    /// <summary>
    /// Characters outside ASCII are encoded as '?'.
    /// </summary>
    public static byte[] ToAsciiBytes(string str) {
        ASCIIEncoding enc = new ASCIIEncoding();
        return enc.GetBytes(str);
    }
}
