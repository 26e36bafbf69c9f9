using System;
using System.IO;
using System.Threading;

namespace Loging
{
    /// <summary>
    /// Each instance keeps its own lock, so only writes through the same Writer are serialized with
    /// each other.
    /// </summary>
    public class Writer
    {
        // Поле по умолчанию равно 5, что означает все сообщения
        public int severity { get; set; }
        // Идентификатор, входящий в имя файла журнала
        public string reference { get; set; }

        public Writer(string reference_)
        {
            reference = reference_;
            // A message is written only when its severity number is 5 or lower, so larger numbers
            // are skipped.
            severity = 5;
        }

        // Объект для блокировки
        private object writeLock = new object();
        // Метод для записи в файл
        // text - сообщение
        // code - код в Error формате
        // source - источник ошибки
        // message_severity - критичность сообщения
        public void toFile(string text, string code, string source, int message_severity)
        {
            // The lock covers the whole open, write and close of the file, so entries from
            // different threads never interleave within one line.
            lock (writeLock)
            {
                if (message_severity <= this.severity)
                {
                    // Calling LogEntry directly skips both the lock and the severity check.
                    LogEntry(reference, text, code, source);
                }
            }
        }

        // Метод, выполняющий запись в файл
        // Создает новый файл, если файл существует, то добавляет запись в конец файла
        public void LogEntry(string reference, string text, string code, string source)
        {
            // Строка с адресом каталога журналов
            string file = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\i-Catcher Console\Logs\";
            // Если каталог уже существует, ошибки не будет.
            Directory.CreateDirectory(file);

            // Добавляем в путь имя файла
            file = file + @"i-Catcher Console_" + reference + "-" + System.DateTime.Today.ToString("yyMMdd") + ".log";
            // Открываем файл на запись
            using (FileStream log = new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
            using (TextWriter tw = new StreamWriter(log))
            {

                String code_;
                // A null code still produces "()".
                code_ = "(" + code + ")";

                // Если текст сообщения равен пустой строке, то делаем перевод строки, для удобства чтения лога
                if (text == String.Empty)
                {
                    // Only an exactly empty string gives a blank line; null text still writes a
                    // timestamped entry.
                    tw.WriteLine();
                }
                else
                {
                    String WriteText;
                    // With source "Cam" and code "E1", the line is the timestamp, a tab, "Cam", a
                    // tab, then "(E1) text".
                    WriteText = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + source + "\t" + code_ + " " + text;
                    // В переменную WriteText формируется строка с текстом, который будет записан
                    tw.WriteLine(WriteText);
                }
            }
        }
    }
}
