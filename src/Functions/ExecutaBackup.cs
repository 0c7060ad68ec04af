/*
 * Runs one configured database backup with the external Gbak.exe tool and verifies it by restoring
 * the result. Backup loads database and backup definitions into static arrays, runs the tool for
 * the first matching pair and judges success only from marker text in the logs. After a verified
 * restore it compresses the work folder with the SevenZip library, records the run in the tasks
 * XML, copies the archive and prunes old files. Failures raise the task's error counter and email
 * the log. RestoreTest relies on the arrays Backup fills and the Email the constructor creates.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using SevenZip;

namespace EVMENO.Functions
{
    public class ExecutaBackup
    {
        /// <summary>
        /// These fixed-size buffers are filled by LerArquivos and shared by every instance and
        /// call. Only entries below the counts the readers return are used.
        /// </summary>
        public static Tarefas[] TarefasExecutar = new Tarefas[200];
        public static DataBases[] DataBasesDisp = new DataBases[200];
        public static Backups[] BackupsDisp = new Backups[200];
        public static ConfigEmail ConfigEmail = new ConfigEmail();
        public static string ParamBck;
        public static string NameFileVerbose;
        /// <summary>
        /// The constructor assigns this and the static methods use it. If no instance exists, a
        /// failure email attempt ends in the surrounding catch.
        /// </summary>
        public static Email SendEmail;

        public ExecutaBackup()
        {
            SendEmail = new Email();
        }

        /// <summary>
        /// Both exit paths return true, whether or not a definition matched or the backup and
        /// restore succeeded. Outcomes reach callers only through the log, the error counter and
        /// the email. A missing Gbak.exe or log file throws outside the inner try blocks and leaves
        /// the method.
        /// </summary>
        public bool Backup(string nome, string idTarefa, bool isVerboseScreen)
        {
            var escreveArq = new EscreveArquivo();
            escreveArq.Escreve(" ", false);
            escreveArq.Escreve("Executando Backup: " + nome, false);

            // Ler teste no arquivo
            var lerArquivos = new LerArquivos();
            // The returned counts bound the loops below, so entries left in the arrays from
            // earlier calls beyond those counts are ignored.
            int resultDataBase = lerArquivos.LerDataBase(DataBasesDisp);
            int resultBackup = lerArquivos.LerBackup(nome, BackupsDisp);

            escreveArq.Escreve("Inicia: " + nome, false);

            for (int x = 0; x < resultDataBase; x++)
            {
                if (DataBasesDisp[x].DATABASE_NAME.ToString() == nome)
                {
                    escreveArq.Escreve(DataBasesDisp[x].DATABASE_NAME.ToString(), false);
                    for (int y = 0; y < resultBackup; y++)
                    {
                        if (BackupsDisp[y].BACKUP_NAME == DataBasesDisp[x].DATABASE_NAME)
                        {
                            escreveArq.Escreve("Inicia a tarefa Backup nome " + BackupsDisp[y].BACKUP_NAME.ToString(), false);

                            var bancodados = DataBasesDisp[x].DATABASE_PATH_DATABASE;
                            // Armazena o nome do FBK
                            var nameFbkFile = nome + DateTime.Now.ToString("ddMMyyyyHHmmss");
                            // The work folder and the archive beside it share the base name. The
                            // folder holds the tool's outputs until they are compressed into
                            // nameFile7z.
                            var nameDir = BackupsDisp[y].BACKUP_PATH_BACKUP + "\\" + nameFbkFile;
                            var nameFile7z = BackupsDisp[y].BACKUP_PATH_BACKUP + "\\" + nameFbkFile + ".7z";
                            var backupcopia = BackupsDisp[y].BACKUP_PATH_BACKUP_COPIA;

                            //diretorio
                            try
                            {
                                Directory.CreateDirectory(nameDir);
                            }
                            catch (Exception erro)
                            {
                                escreveArq.Escreve("Erro " + erro.Message, false);
                            }

                            // Adds the server to the database path. With server srv and path
                            // C:\db\a.fdb, 1 gives srv:C:\db\a.fdb, 2 gives \\srv\C:\db\a.fdb and
                            // 3 gives srv@C:\db\a.fdb. Zero or any other number keeps the local
                            // path, and non-numeric text throws out of Backup.
                            switch (Convert.ToInt32(DataBasesDisp[x].DATABASE_PROTOCOLO.ToString()))
                            {
                                case 1:
                                    bancodados = DataBasesDisp[x].DATABASE_SERVIDOR + ":" + bancodados;
                                    break;
                                case 2:
                                    bancodados = "\\\\" + DataBasesDisp[x].DATABASE_SERVIDOR + "\\" + bancodados;
                                    break;
                                case 3:
                                    bancodados = DataBasesDisp[x].DATABASE_SERVIDOR + "@" + bancodados;
                                    break;
                                case 0:
                                    break;
                            }

                            // This is cleared first because the field is static and the appends
                            // below would otherwise carry switches over from the previous run.
                            ParamBck = string.Empty;

                            // Each enabled option appends one switch in a fixed order. For
                            // example, checksum and metadata-only set with format 1 produce " -ig
                            // -m -t".
                            if (Convert.ToBoolean(BackupsDisp[y].BACKUP_IGNORE_CHECKSUM))
                            {
                                ParamBck += " -ig";
                            }

                            if (Convert.ToBoolean(BackupsDisp[y].BACKUP_IGNORE_TRANS_LIMBO))
                            {
                                ParamBck += " -l";
                            }

                            if (Convert.ToBoolean(BackupsDisp[y].BACKUP_METADATA_ONLY))
                            {
                                ParamBck += " -m";
                            }

                            if (Convert.ToBoolean(BackupsDisp[y].BACKUP_GARBAGE_COLLECTION))
                            {
                                ParamBck += " -g";
                            }

                            if (Convert.ToBoolean(BackupsDisp[y].BACKUP_OLD_METADATA))
                            {
                                ParamBck += " -ol";
                            }

                            if (Convert.ToBoolean(BackupsDisp[y].BACKUP_CONVERT_TABLE))
                            {
                                ParamBck += " -co";
                            }

                            // Format 1 selects -t and every other value selects -nt, so exactly
                            // one of the two is always present.
                            if (Convert.ToInt32(BackupsDisp[y].BACKUP_FORMAT) == 1)
                            {
                                ParamBck += " -t";
                            }
                            else
                            {
                                ParamBck += " -nt";
                            }

                            // All outputs share the base name inside the work folder: .fbk is the
                            // backup, .fdb the test-restored database, .log the backup log and
                            // .rst the restore log.
                            var fbk = nameDir + "\\" + nameFbkFile + ".fbk";
                            var fdb = nameDir + "\\" + nameFbkFile + ".fdb";
                            NameFileVerbose = nameDir + "\\" + nameFbkFile + ".log";
                            var nameFileRst = nameDir + "\\" + nameFbkFile + ".rst";
                            var executavel = DataBasesDisp[x].DATABASE_PATH_LIBRARY.ToString() + "\\Gbak.exe";
                            // The arguments are split around the password, so the logged command
                            // shows ***** while the real password goes only into the process
                            // arguments.
                            var argumentosInicio = "-B" + ParamBck + " -v -user " + DataBasesDisp[x].DATABASE_USER_NAME.ToString()
                                        + " -pass ";
                            // The path after -y is the log that CheckBackup reads. The source
                            // database and the .fbk target follow, each quoted so that spaces in
                            // paths survive.
                            var argumentosFim = " -y \"" + NameFileVerbose + "\" \"" + bancodados + "\" \"" + fbk + "\"";
                            escreveArq.Escreve("Comando: \"" + executavel + "\" " + argumentosInicio + "*****" + argumentosFim, false);

                            //inicia o processo de backup
                            var startInfo = new ProcessStartInfo(executavel, argumentosInicio + DataBasesDisp[x].DATABASE_PASS_WORD.ToString() + argumentosFim)
                            {
                                UseShellExecute = false
                            };
                            // Without the shell the executable runs directly. WaitForExit has no
                            // timeout, and the exit code is never read.
                            using (var myProcess = Process.Start(startInfo))
                            {
                                if (myProcess != null)
                                {
                                    myProcess.WaitForExit();
                                }
                            }

                            // Success is judged only from the log text. If the tool never wrote
                            // the log, ReadAllText throws and Backup exits without counting the
                            // error.
                            if (CheckBackup(NameFileVerbose) == false)
                            {
                                // The error is counted before the email is tried, and email
                                // failures are swallowed, so the counter rises even when no
                                // message goes out.
                                AlteraTarefas.AlteraQtd_Erros(idTarefa);

                                try
                                {
                                    SendEmail.EnviaEmail(
                                        "Erro ao executar o Backup!",
                                        "TQSGBAR - Manager",
                                        NameFileVerbose,
                                        "B");
                                }
                                catch
                                {
                                    //nao precisa tratar
                                }
                            }
                            else
                            {
                                escreveArq.Escreve("Backup Efetuado com Sucesso!", false);

                                // If the test restore fails, the uncompressed folder stays and
                                // compression, copy and pruning are skipped. RestoreTest has
                                // already counted and reported that failure.
                                if (RestoreTest(x, idTarefa, fbk, fdb, nameFileRst))
                                {
                                    //deletando arquivos de backup e restauração de teste
                                    try
                                    {
                                        if (Directory.Exists(nameDir))
                                        {
                                            // Removing the restore log and the restored database
                                            // leaves only the .fbk and the backup log to archive.
                                            // If the first delete throws, the second is skipped.
                                            File.Delete(nameFileRst);
                                            File.Delete(fdb);
                                        }
                                    }
                                    catch (Exception erro)
                                    {
                                        escreveArq.Escreve(erro.Message, false);
                                    }

                                    //Aplicando a compactação de arquivos
                                    try
                                    {
                                        escreveArq.Escreve("Começa 7Zip", false);
                                        var assembly = Assembly.GetEntryAssembly();
                                        var pathDll = Path.GetDirectoryName(assembly.Location) + "/7z.dll";
                                        escreveArq.Escreve(pathDll, false);

                                        var compressZip = new SevenZipCompressor();
                                        SevenZipBase.SetLibraryPath(pathDll);
                                        compressZip.CompressionLevel = CompressionLevel.Normal;
                                        compressZip.CompressionMode = CompressionMode.Create;
                                        compressZip.CompressionMethod = CompressionMethod.Lzma2;
                                        compressZip.FastCompression = true;
                                        compressZip.CompressDirectory(nameDir, nameFile7z);
                                        escreveArq.Escreve("Termina 7Zip", false);

                                        // The folder, .fbk included, is removed only when the
                                        // archive file exists, so a failed compression leaves the
                                        // raw backup on disk.
                                        if (File.Exists(nameFile7z))
                                        {
                                            Directory.Delete(nameDir, true);
                                        }

                                        // This runs only if compression did not throw. It stamps
                                        // the last-run time and resets the error counter.
                                        AlteraTarefas.AlteraTarefa(idTarefa);
                                    }
                                    catch (Exception erro)
                                    {
                                        escreveArq.Escreve(erro.Message, false);
                                    }

                                    try
                                    {
                                        //Faz a copia do arquivo para outra local/servidor
                                        if (BackupsDisp[y].BACKUP_PATH_BACKUP_COPIA != string.Empty)
                                        {
                                            var user = BackupsDisp[y].BACKUP_USER;
                                            var password = BackupsDisp[y].BACKUP_PASSWORD;
                                            var copy = new Copy();
                                            // The full archive path is passed, and CopyArquivos
                                            // copies it only when that exact path is among the .7z
                                            // files of the backup folder. Because CopyArquivos
                                            // logs and swallows its own errors, "Finaliza Copia"
                                            // is written even when nothing was copied.
                                            copy.CopyArquivos(BackupsDisp[y].BACKUP_PATH_BACKUP, backupcopia, nameFile7z, user, password);
                                            escreveArq.Escreve("Finaliza Copia", false);
                                        }
                                    }
                                    catch (Exception erro)
                                    {
                                        escreveArq.Escreve("Erro Copia: " + erro.Message, false);
                                    }

                                    var manterArquivos = new ManterArquivos();

                                    // A non-numeric history count throws in Convert.ToInt32 and,
                                    // like any pruning error, is ignored.
                                    try
                                    {
                                        //quantidade de arquivo de backup para manter no diretorio local
                                        manterArquivos.ManterArquivosBackup(BackupsDisp[y].BACKUP_PATH_BACKUP.ToString(), Convert.ToInt32(BackupsDisp[y].BACKUP_QTDE_HISTORICO.ToString()));
                                    }
                                    catch
                                    {
                                        //Nao precisa persistir
                                    }

                                    try
                                    {
                                        //Deletar arquivo de log antigo 5 dias
                                        manterArquivos.ManterArquivosLog(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), 5, "*.log");
                                    }
                                    catch
                                    {
                                        //Nao precisa persistir
                                    }

                                    var assemblyEntrada = Assembly.GetEntryAssembly();

                                    try
                                    {
                                        //Deletar Email antigo enviados
                                        manterArquivos.ManterArquivosLog(Path.GetDirectoryName(assemblyEntrada.Location), 2, "*.txt");
                                    }
                                    catch
                                    {
                                        //Nao precisa persistir
                                    }
                                }
                            }

                            escreveArq.Escreve("Finaliza a tarefa Backup", false);

                            // The loop stops at the first backup definition matching the database,
                            // so later entries with the same name never run.
                            return true;
                        }
                    }
                }
            }

            // This is reached when no database or backup definition matches the name. Only the
            // opening log lines have been written.
            return true;
        }

        /// <summary>
        /// Restores the .fbk into a test database at fdb, logging to nameFileRst. idxDataBase
        /// indexes DataBasesDisp as filled by the last Backup call. The result is true only when
        /// CheckRestore finds its marker.
        /// </summary>
        public static bool RestoreTest(int idxDataBase, string idtarefa, string fbk, string fdb, string nameFileRst)
        {
            var escreveArq = new EscreveArquivo();
            bool executadoVerificado = false;

            // Comando de restauração
            var executavel = DataBasesDisp[idxDataBase].DATABASE_PATH_LIBRARY.ToString() + "\\Gbak.exe";
            // Here the password sits in the argument string, and this command is never logged. The
            // value after -p is the configured page size.
            var restoreTeste = " -v -user " + DataBasesDisp[idxDataBase].DATABASE_USER_NAME.ToString()
                        + " -pass " + DataBasesDisp[idxDataBase].DATABASE_PASS_WORD.ToString()
                        + " -rep -p " + DataBasesDisp[idxDataBase].DATABASE_PAGE_SIZE.ToString() +
                        " -y  \"" + nameFileRst + "\" \"" + fbk
                        + "\" \"" + fdb + "\"";

            escreveArq.Escreve("Inicia Restauração Teste", false);

            var startInfo = new ProcessStartInfo(executavel, restoreTeste)
            {
                UseShellExecute = false
            };
            using (var myProcess = Process.Start(startInfo))
            {
                if (myProcess != null)
                {
                    myProcess.WaitForExit();
                }
            }

            escreveArq.Escreve("Final Restauração Teste", false);

            // A missing .rst file makes ReadAllText throw out of RestoreTest. Because the call in
            // Backup is outside any try, the exception leaves Backup too.
            if (CheckRestore(nameFileRst) == false)
            {
                escreveArq.Escreve("Erro ao executar o Restore!", false);
                AlteraTarefas.AlteraQtd_Erros(idtarefa);

                try
                {
                    // The restore log goes as the attachment. Any send failure, including a null
                    // SendEmail, lands in the catch.
                    SendEmail.EnviaEmail("Erro ao executar o Restore!", "TQSGBAR - Manager", nameFileRst, "R");
                }
                catch
                {
                    escreveArq.Escreve("Erro ao enviar o Email!", false);
                }
            }
            else
            {
                escreveArq.Escreve("Restore Efetuado com Sucesso!", false);
                executadoVerificado = true;
            }

            return executadoVerificado;
        }

        /// <summary>
        /// Returns true only if the log contains this exact line. The match is ordinal and
        /// case-sensitive, and the whole file is read into memory.
        /// </summary>
        public static bool CheckBackup(string nome)
        {
            return File.ReadAllText(nome).Contains("gbak:closing file, committing, and finishing.");
        }

        /// <summary>
        /// Applies the same rule as CheckBackup, using the closing message a completed restore log
        /// is expected to contain.
        /// </summary>
        public static bool CheckRestore(string nome)
        {
            return File.ReadAllText(nome).Contains("gbak:finishing, closing, and going home");
        }
    }
}
