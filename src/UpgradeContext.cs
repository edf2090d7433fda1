using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net;
using System.Text.RegularExpressions;

using UpgradeWizard.Properties;

using Wizard.UI;
using Wizard.Controls;

namespace UpgradeWizard
{

   /// <summary>
   /// The upgrade context for the Uniti upgrade wizard.  This class is used
   /// to keep track of all of the settings which will apply to the Uniti 
   /// upgrade wizard.
   /// </summary>
   public class UpgradeContext
   {
      /// <summary>
      /// String to identify the folder containing firmware _files for ARM
      /// </summary>
      private static readonly string ARM_FIRMWARE_FOLDER_NAME = "ARM";

      /// <summary>
      /// File pattern to identify the files containing firmware for ARM
      /// </summary>
      private static readonly string ARM_FIRMWARE_FILE_PATTERN = "*.srec";

      /// <summary>
      /// String to identify the folder containing firmware for CD
      /// </summary>
      private static readonly string CD_FIRMWARE_FOLDER_NAME = "CD";

      /// <summary>
      /// File pattern to identity files cotaining firmware for CD
      /// </summary>
      private static readonly string CD_FIRMWARE_FILE_PATTERN = "*.srec";

      /// <summary>
      /// String to identify the folder containing firmware for DSP
      /// </summary>
      private static readonly string DSP_FIRMWARE_FOLDER_NAME = "DSP";

      /// <summary>
      /// File pattern to identify the files containing firmware for DSP
      /// </summary>
      private static readonly string DSP_FIRMWARE_FILE_PATTERN = "*.ldr";

      /// <summary>
      /// String used to identify folders containing firmware for different streamers
      /// </summary>
      private static readonly string STREAMER_FIRMWARE_FOLDER_PREFIX = "SEDMP";

      /// <summary>
      /// File pattern to identify the files containing firmware for the streamer
      /// </summary>
      private static readonly string STREAMER_FIRMWARE_FILE_PATTERN = "*.bcd";

      /// <summary>
      /// Maps all the product firmware names onto names for a nice display
      /// </summary>
      private static readonly Dictionary<string, string> PRODUCT_NAMES = new Dictionary<string, string>();

      /// <summary>
      /// Maps all the product firmware names onto folder names for where their firmware will be found
      /// </summary>
      private static readonly Dictionary<string, string> PRODUCT_FOLDERS = new Dictionary<string, string>();

      /// <summary>
      /// Maps all the streamwr firmware names onto folder names for where their firmware will be found
      /// </summary>
      private static readonly Dictionary<string, string> STREAMER_FOLDERS = new Dictionary<string, string>();

      /// <summary>
      /// The object used to compare firmware version folder names
      /// </summary>
      private static readonly IComparer<System.IO.DirectoryInfo> COMPARE_FIRMWARE_VERSIONS = new FirmwareVersionComparer();

      /// <summary>
      /// The COM port on which to listen to the UNITI's console.
      /// The COM port _name which this application should use.
      /// </summary>
      private string _comPortName = "";

      /// <summary>
      /// The COM port on which to listen to the UNITI's console.
      /// </summary>
      private MySerialPort _comPort = null;

      /// <summary>
      /// The product name for the Uniti being upgraded. Note this is a read only
      /// value and is determined from the firmware advertised by the unit.
      /// </summary>
      private string _rawProductName = "";

      /// <summary>
      /// "Official" product name for the Uniti being upgraded. Note this is a read only
      /// value and is looked up from the raw product name.
      /// </summary>
      private string _productName = null;

      /// <summary>
      /// Flag to indicate whether the connected server is a legacy system or not, legacy systems
      /// require the firmware upgrade to be sent over a differen communication procedure.
      /// </summary>
      private bool _isLegacySystem = false;

      /// <summary>
      /// The firmware version folders available for the product, one of which
      /// should be chosen for the upgrade
      /// </summary>
      private System.IO.DirectoryInfo[] _availableFirmwareVersions = null;

      /// <summary>
      /// Flag to indicate that the available firmware has been initialised.
      /// </summary>
      private bool _availableFirmwareInitialised = false;

      /// <summary>
      /// The firmware _version of the Uniti being upgraded.  This is a read only
      /// value and is determined from advertised by the unit.
      /// </summary>
      private string _firmwareVersion = "";

      /// <summary>
      /// The index into the available firmware versions array of the firmware version
      /// to upgrade to.  If negative, then no available unit has been found.
      /// </summary>
      private int _selectedUpgrade = -1;

      /// <summary>
      /// The firmware file, if any, on the targetted interface to be used for
      /// an upgrade ARM code.
      /// </summary>
      private System.IO.FileInfo _firmwareFileARM = null;

      /// <summary>
      /// The firmware file, if any, on the targetted interface to be used for
      /// an upgrade CD code.
      /// </summary>
      private System.IO.FileInfo _firmwareFileCD = null;

      /// <summary>
      /// The firmware file, if any, on the targetted interface to be used for
      /// an upgrade DSP code.
      /// </summary>
      private System.IO.FileInfo _firmwareFileDSP = null;

      /// <summary>
      /// The firmware file, if any, on the targetted interface to be used for
      /// an upgrade DSP Bootloader code.
      /// </summary>
      private System.IO.FileInfo _firmwareFileDSPBootloader = null;

      /// <summary>
      /// The type of streamer for which the firmware upgrade is going to be done.
      /// </summary>
      private string _streamerType = null;

      /// <summary>
      /// The firmware file, if any, on the targetted interface to be used for
      /// an upgrade Streamer code.
      /// </summary>
      private System.IO.FileInfo _firmwareFileStreamer = null;

      /// <summary>
      /// Counts the attempts to connect to the Uniti to determine its IP address.
      /// </summary>
      private uint _ipAddressAttempts = 0;

      /// <summary>
      /// The IP address of the Uniti which has to upgraded found on the network
      /// via the remote client in the Upgrade wizard page.
      /// </summary>
      private IPAddress _unitiIP = null;

      /// <summary>
      /// Flag to indicate whether the Uniti IP address is accessible or not
      /// </summary>
      private bool _unitiIPAccessible = false;

      /// <summary>
      /// The state indicating whether the _reprogramming process for the AVR of the
      /// Uniti has been successful.
      /// </summary>
      private ActionState _reprogramming = ActionState.Pending;

      /// <summary>
      /// The percent completion of the firmware _reprogramming operation.
      /// </summary>
      private uint _uploadPercent = 0;

      /// <summary>
      /// The state indicating whether the restarting process for the AVR of the
      /// Uniti has been successful.
      /// </summary>
      private ActionState _restarting = ActionState.Pending;

      /// <summary>
      /// A count of the lines of SRecord sent to the unit
      /// </summary>
      private uint _linesSent = 0;

      /// <summary>
      /// A count of the retries attempted when the unit does not respond as expected
      /// </summary>
      private uint _retries = 0;

      /// <summary>
      /// A flag to indicate that the current activity on AVR or Streamer _reprogramming has been cancelled.
      /// </summary>
      private bool _cancelled = false;

      /// <summary>
      /// Firmware files to be tested
      /// </summary>
      private static readonly string[] FIRMWARE_TESTS = {
         "1.0.0(100) Fred",
         "1.00.000(100) Fred",
         "1.0.0(101) Alan",
         "1.0.2(101) Boris",
         "1.0.3(101) Ahab",
         "1.0.10(102) Joe",
         "1.1.0 Next",
         "2.0.0 Final",
         "Early release",
         "Other rubbish",
         "1.5 Invalid",
      };

      static UpgradeContext()
      {
         PRODUCT_NAMES["UNITI"] = Resources.ProductUNITI;
         PRODUCT_NAMES["CUTE"] = Resources.ProductCUTE;
         PRODUCT_NAMES["MATRIC"] = Resources.ProductMATRIC1M;
         PRODUCT_NAMES["MATRIC2M"] = Resources.ProductMATRIC2M;
         PRODUCT_NAMES["SUPER"] = Resources.ProductSUPER;
         PRODUCT_NAMES["NDS"] = Resources.ProductNDS;
         PRODUCT_NAMES["NDXS"] = Resources.ProductNDXS;
         // NDXS and ND5XS share a display name and a firmware folder.
         PRODUCT_NAMES["ND5XS"] = Resources.ProductNDXS;
         PRODUCT_NAMES["NAC172"] = Resources.ProductNAC172;
         PRODUCT_NAMES["NAC272"] = Resources.ProductNAC272;
         PRODUCT_NAMES["UNITI2"] = Resources.ProductUNITI2;
         PRODUCT_NAMES["LITE"] = Resources.ProductLITE;
         PRODUCT_FOLDERS["UNITI"] = "UNITI";
         PRODUCT_FOLDERS["CUTE"] = "QUTE";
         PRODUCT_FOLDERS["MATRIC"] = "NDX1";
         PRODUCT_FOLDERS["MATRIC2M"] = "NDX2";
         PRODUCT_FOLDERS["SUPER"] = "SUPERU";
         PRODUCT_FOLDERS["NDS"] = "NDS";
         PRODUCT_FOLDERS["NDXS"] = "ND5XS";
         PRODUCT_FOLDERS["ND5XS"] = "ND5XS";
         PRODUCT_FOLDERS["NAC172"] = "NACN172";
         PRODUCT_FOLDERS["NAC272"] = "NACN272";
         PRODUCT_FOLDERS["UNITI2"] = "UNITI2";
         PRODUCT_FOLDERS["LITE"] = "ULITE";
         STREAMER_FOLDERS["SEDMP1"] = "SeDMP1-1";
         STREAMER_FOLDERS["SEDMP2A"] = "SeDMP2-3A";
         STREAMER_FOLDERS["SEDMP2D"] = "SeDMP2-3D";
         STREAMER_FOLDERS["SEDMP3"] = "SeDMP3-0";
      }

      /// <summary>
      /// Gets the COM port on which to listen to the UNITI's console. 
      /// </summary>
      public string ComPortName
      {
         get { return _comPortName; }
         set { _comPortName = value; }
      }

      /// <summary>
      /// Gets the COM port on which to listen to the UNITI's console. 
      /// </summary>
      public MySerialPort ComPort
      {
         get { return _comPort; }
         set { _comPort = value; }
      }

      /// <summary>
      /// Gets the product name for the Uniti being upgraded. Note this is a read only
      /// value and is determined from the firmware advertised by the unit.
      /// </summary>
      public string RawProductName
      {
         get { return _rawProductName; }
         set
         {
            _rawProductName = value;
            // Dropping the cached display name and firmware list makes both be looked up again for
            // the new product. The selection index is reset only when the list is next rebuilt.
            _productName = null;
            _availableFirmwareVersions = null;
            _availableFirmwareInitialised = false;
         }
      }

      /// <summary>
      /// Gets the "official" product name for the Uniti being upgraded. Note this is a read only
      /// value and is looked up from the raw product name.
      /// </summary>
      public string ProductName
      {
         get
         {
            // The display name is cached until RawProductName is set. A raw name with no entry is
            // shown as it stands.
            if(_productName == null)
            {
               if(PRODUCT_NAMES.ContainsKey(_rawProductName))
               {
                  _productName = PRODUCT_NAMES[_rawProductName];
               }
               else
               {
                  _productName = _rawProductName;
               }
            }
            return _productName;
         }
      }

      /// <summary>
      /// Gets and sets the flag indicating whether the connected system is a legacy system or not
      /// </summary>
      public bool IsLegacySystem
      {
         get { return _isLegacySystem; }
         set { _isLegacySystem = value; }
      }

      /// <summary>
      /// Gets the firmware version of the Uniti being upgraded.  This is a read only
      /// value and is determined from advertised by the unit.
      /// </summary>
      public string FirmwareVersion
      {
         get { return _firmwareVersion; }
         set
         {
            _firmwareVersion = value;
            _availableFirmwareVersions = null;
            _availableFirmwareInitialised = false;
            // A new firmware version forces the list to be rebuilt and the streamer type to be
            // chosen again.
            _streamerType = null;
         }
      }

      /// <summary>
      /// Gets the firmware versions available for the product being upgraded
      /// </summary>
      public System.IO.DirectoryInfo[] AvailableFirmwareVersions
      {
         get
         {
            // The list is built lazily and rebuilt after RawProductName or FirmwareVersion is set.
            if (_availableFirmwareVersions == null || !_availableFirmwareInitialised)
            {
               String exeDirectory = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
               String folderName;
               // A raw name absent from PRODUCT_FOLDERS gives no folder and so an empty list.
               if (PRODUCT_FOLDERS.ContainsKey(_rawProductName))
               {
                  folderName = PRODUCT_FOLDERS[_rawProductName];
               }
               else
               {
                  folderName = null;
               }
               if (exeDirectory == null || folderName == null)
               {
                  Console.WriteLine("No firmware because either unable to find application path or " + _rawProductName + " is not a recognised product type");
                  _availableFirmwareVersions = new System.IO.DirectoryInfo[0];
               }
               else
               {
                  // Expected layout: <exe folder>\Firmware\<product folder>\<version folder>\{ARM,
                  // CD, DSP, SEDMP...}.
                  System.IO.DirectoryInfo firmwareDir = new System.IO.DirectoryInfo(System.IO.Path.Combine(System.IO.Path.Combine(exeDirectory, @"Firmware"), folderName));
                  try
                  {
                     _availableFirmwareVersions = firmwareDir.GetDirectories();
                     // i is the live length of the list. Removing an entry shrinks i and steps j
                     // back, so the entry moved into slot j is checked next. For [A, B, C] with B
                     // rejected at j = 1, C moves to slot 1, i becomes 2 and j is 1 again on the
                     // next pass.
                     for (int i = _availableFirmwareVersions.Length, j = 0; j < i; j++)
                     {
                        bool gotARM = false;
                        bool gotStreamer = false;
                        foreach (System.IO.DirectoryInfo firmwareDetailDir in  _availableFirmwareVersions[j].GetDirectories())
                        {
                           // Folder names are upper-cased before matching, so "SeDMP2-3A" counts
                           // as a streamer folder.
                           string firmwareDetailFolderName = firmwareDetailDir.Name.ToUpperInvariant();
                           System.IO.FileInfo[]? firmwareDetailFiles;
                           if (firmwareDetailFolderName == ARM_FIRMWARE_FOLDER_NAME)
                           {
                              firmwareDetailFiles = firmwareDetailDir.GetFiles(ARM_FIRMWARE_FILE_PATTERN);
                              gotARM = true;
                           }
                           else if (firmwareDetailFolderName == CD_FIRMWARE_FOLDER_NAME)
                           {
                              firmwareDetailFiles = firmwareDetailDir.GetFiles(CD_FIRMWARE_FILE_PATTERN);
                           }
                           else if (firmwareDetailFolderName == DSP_FIRMWARE_FOLDER_NAME)
                           {
                              firmwareDetailFiles = firmwareDetailDir.GetFiles(DSP_FIRMWARE_FILE_PATTERN);
                           }
                           else if (firmwareDetailFolderName.StartsWith(STREAMER_FIRMWARE_FOLDER_PREFIX))
                           {
                              firmwareDetailFiles = firmwareDetailDir.GetFiles(STREAMER_FIRMWARE_FILE_PATTERN);
                              gotStreamer = true;
                           }
                           else
                           {
                              firmwareDetailFiles = null;
                           }
                           if(firmwareDetailFiles != null)
                           {
                              // Each recognised subfolder must hold exactly one matching file, so
                              // an empty folder also rejects the version. Only DSP may hold two:
                              // the firmware and its bootloader.
                              if(firmwareDetailFiles.Length != 1)
                              {
                                 if (!(firmwareDetailFolderName == DSP_FIRMWARE_FOLDER_NAME && firmwareDetailFiles.Length == 2))
                                 {
                                    // There can only be one valid file in a firmware folder of each type (assumption is made elsewhere, bad stuff happens)
                                    Console.WriteLine(_availableFirmwareVersions[j].Name + " not valid firmware because too many files in the folder " + firmwareDetailFolderName);
                                    // Clearing gotARM is what rejects the whole version, whatever
                                    // gotStreamer holds.
                                    gotARM = false;
                                    break;
                                 }
                              }
                           }
                        }
                        // A version is kept only with an ARM folder and at least one SEDMP folder
                        // of any streamer type. CD and DSP are optional, and unrecognised
                        // subfolders are ignored.
                        if(!gotARM || !gotStreamer)
                        {
                           // Every folder must have at least an ARM and a streamer upgrade folder else no firmware will be allowed with this version
                           Console.WriteLine(_availableFirmwareVersions[j].Name + " not valid firmware because too many files or too few");
                           if(j < (i - 1))
                           {
                              Array.Copy(_availableFirmwareVersions, j + 1, _availableFirmwareVersions, j, i - j - 1);
                           }
                           i--;
                           j--;
                           Array.Resize(ref _availableFirmwareVersions, i);
                        }
                     }
                  }
                  catch (Exception e)
                  {
                     // Any failure reading the folders, including a missing Firmware\<product>
                     // folder, leaves an empty list instead of throwing to the caller.
                     Console.WriteLine("No firmware available due to exception: " + e.Message);
                     _availableFirmwareVersions = new System.IO.DirectoryInfo[0];
                  }
               }
               _availableFirmwareInitialised = true;
               // Indexes into the previous list no longer apply once it has been rebuilt.
               _selectedUpgrade = -1;
            }
            // The sort is in place and runs on every read, so an index a caller takes from the
            // returned array is the same index SelectedUpgrade and StreamerType use.
            Array.Sort(_availableFirmwareVersions, COMPARE_FIRMWARE_VERSIONS);
            return _availableFirmwareVersions;
         }
      }

      /// <summary>
      /// Gets and sets the index into the available firmware versions array of the firmware version
      /// to upgrade to.  If negative, then no available unit has been found. Selecting this version
      /// will initialise the various _files for the ARM, CD, DSP and DSP Bootloader firmware if the
      /// selected version has them available.
      /// </summary>
      public int SelectedUpgrade
      {
         get { return _selectedUpgrade; }
         set
         {
            try
            {
               // Takes the first ARM folder and its first .srec; the list check ensures one exists
               // unless the disk has changed since. Any failure below, including an out-of-range
               // value or no list yet, lands in the catch, which clears every file.
               _firmwareFileARM = _availableFirmwareVersions[value].GetDirectories(ARM_FIRMWARE_FOLDER_NAME)[0].GetFiles(ARM_FIRMWARE_FILE_PATTERN)[0];
               System.IO.DirectoryInfo[] tempFolders = _availableFirmwareVersions[value].GetDirectories(CD_FIRMWARE_FOLDER_NAME);
               // CD is optional. With one CD folder but no .srec inside it, the indexing throws
               // and every file is cleared.
               if (tempFolders.Length == 1)
               {
                  _firmwareFileCD = tempFolders[0].GetFiles(CD_FIRMWARE_FILE_PATTERN)[0];
               }
               else
               {
                  _firmwareFileCD = null;
               }
               tempFolders = _availableFirmwareVersions[value].GetDirectories(DSP_FIRMWARE_FOLDER_NAME);
               if (tempFolders.Length == 1)
               {
                  System.IO.FileInfo[] tempFiles = tempFolders[0].GetFiles(DSP_FIRMWARE_FILE_PATTERN);
                  if(tempFiles.Length == 1)
                  {
                     // A lone bootloader is not used: both DSP files stay null.
                     if(_isBootloaderFile(tempFiles[0]))
                     {
                        _firmwareFileDSP = null;
                     }
                     else
                     {
                        _firmwareFileDSP = tempFiles[0];
                     }
                     _firmwareFileDSPBootloader = null;
                  }
                  else
                  {
                     // With no .ldr files this indexing throws and the catch clears every file.
                     bool firmwareFile0IsBootloader = _isBootloaderFile(tempFiles[0]);
                     bool firmwareFile1IsBootloader = _isBootloaderFile(tempFiles[1]);
                     // Exactly one of the two must be a bootloader. Two bootloaders or two plain
                     // files leave both DSP files null. Only the first two files are examined,
                     // which is all the list check allows.
                     if(firmwareFile0IsBootloader ^ firmwareFile1IsBootloader)
                     {
                        if(firmwareFile0IsBootloader)
                        {
                           _firmwareFileDSP = tempFiles[1];
                           _firmwareFileDSPBootloader = tempFiles[0];
                        }
                        else
                        {
                           _firmwareFileDSP = tempFiles[0];
                           _firmwareFileDSPBootloader = tempFiles[1];
                        }
                     }
                     else
                     {
                        _firmwareFileDSP = null;
                        _firmwareFileDSPBootloader = null;
                     }
                  }
               }
               else
               {
                  _firmwareFileDSP = null;
                  _firmwareFileDSPBootloader = null;
               }
               // The index is stored only after every file resolved, so a failed selection keeps
               // the old index. The streamer file is left as it was; it is resolved only when
               // StreamerType is set, against the selection current at that time.
               _selectedUpgrade = value;
            }
            catch (Exception)
            {
               _firmwareFileARM = null;
               _firmwareFileCD = null;
               _firmwareFileDSP = null;
               _firmwareFileDSPBootloader = null;
            }
         }
      }

      /// <summary>
      /// Looks at a DSP firmware Ldr file to see if it is actually a bootloader file, that's not much fun to get this wrong.
      /// </summary>
      /// <param name="file"></param>
      /// <returns></returns>
      private bool _isBootloaderFile(System.IO.FileInfo file)
      {
         System.IO.FileStream stream = file.OpenRead();
         byte[] data = new byte[4];
         bool result = false;
         try
         {
            stream.Read(data, 0, data.Length);
            // Compares the first four bytes with the ASCII characters 'B', 'o', 'O', 't'. In a
            // file shorter than four bytes the unread bytes stay zero, so it never matches. A
            // failure opening the file propagates to the catch in SelectedUpgrade.
            result = (data[0] == 'B') && (data[1] == 'o') && (data[2] == 'O') && (data[3] == 't');
         }
         finally
         {
            stream.Close();
         }
         return result;
      }

      /// <summary>
      /// Gets the firmware file, if any, on the targetted interface to be used for
      /// an upgrade ARM code.
      /// </summary>
      public System.IO.FileInfo FirmwareFileARM
      {
         get { return _firmwareFileARM; }
      }

      /// <summary>
      /// Gets the firmware file, if any, on the targetted interface to be used for
      /// an upgrade CD code.
      /// </summary>
      public System.IO.FileInfo FirmwareFileCD
      {
         get { return _firmwareFileCD; }
      }

      /// <summary>
      /// Gets the firmware file, if any, on the targetted interface to be used for
      /// an upgrade DSP code.
      /// </summary>
      public System.IO.FileInfo FirmwareFileDSP
      {
         get { return _firmwareFileDSP; }
      }

      /// <summary>
      /// Gets the firmware file, if any, on the targetted interface to be used for
      /// an upgrade DSP Bootloader code.
      /// </summary>
      public System.IO.FileInfo FirmwareFileDSPBootloader
      {
         get { return _firmwareFileDSPBootloader; }
      }

      /// <summary>
      /// Gets and sets the type of streamer for which firmware should be available for.
      /// Assigning a new streamer type will initialise the firmware file for that streamer
      /// type assuming the folder and files are present.
      /// </summary>
      public string StreamerType
      {
         get { return _streamerType; }
         set
         {
            try
            {
               // Names missing from STREAMER_FOLDERS are ignored and leave the type and file as
               // they were. A null value throws inside the try and clears both.
               if (STREAMER_FOLDERS.ContainsKey(value))
               {
                  // The type is stored before the folder lookup, so a missing folder or file
                  // leaves the type set with a null file.
                  _streamerType = value;
                  // Uses the current selection, so SelectedUpgrade must be set first. With no
                  // selection (-1) the indexing throws and both are cleared. The list check only
                  // requires some SEDMP folder, so the folder for this type may be absent.
                  System.IO.DirectoryInfo[] streamerFolders = _availableFirmwareVersions[_selectedUpgrade].GetDirectories(STREAMER_FOLDERS[_streamerType]);
                  if(streamerFolders.Length != 1)
                  {
                     _firmwareFileStreamer = null;
                  }
                  else
                  {
                     System.IO.FileInfo[] streamerFirmwareFiles = streamerFolders[0].GetFiles(STREAMER_FIRMWARE_FILE_PATTERN);
                     if (streamerFirmwareFiles.Length != 1)
                     {
                        _firmwareFileStreamer = null;
                     }
                     else
                     {
                        _firmwareFileStreamer = streamerFirmwareFiles[0];
                     }
                  }
               }
            }
            catch(Exception)
            {
               _streamerType = null;
               _firmwareFileStreamer = null;
            }
         }
      }

      /// <summary>
      /// Gets the firmware file, if any, on the targetted interface to be used for
      /// an upgrade Streamer code for the streamer type currently selected.
      /// </summary>
      public System.IO.FileInfo FirmwareFileStreamer
      {
         get { return _firmwareFileStreamer; }
      }

      /// <summary>
      /// Gets and sets this counter of the number of IP address scan attempts for the unit to be upgraded
      /// </summary>
      public uint IPAddressAttempts
      {
         get { return _ipAddressAttempts; }
         set { _ipAddressAttempts = value; }
      }

      /// <summary>
      /// Gets and sets the IP address of the Uniti being upgraded
      /// </summary>
      public IPAddress UnitiIP
      {
         get { return _unitiIP; }
         set
         {
            _unitiIP = value;
            // A new address must be checked again before it counts as accessible.
            _unitiIPAccessible = false;
         }
      }

      /// <summary>
      /// Gets the IP address of the Uniti being upgraded as display text
      /// </summary>
      public String UnitiIPString
      {
         get
         {
            if (_unitiIP == null)
            {
               return Properties.Resources.IPAddressNotFound;
            }
            else
            {
               return _unitiIP.ToString();
            }
         }
      }

      /// <summary>
      /// Gets and sets the flag indicating wether the Uniti IP address is accessible
      /// </summary>
      public bool UnitiIPAccessible
      {
         get { return _unitiIPAccessible; }
         set { _unitiIPAccessible = value; }
      }

      /// <summary>
      /// Gets and sets the state indicating whether the _reprogramming process for the AVR of the
      /// Uniti has been successful.
      /// </summary>
      public ActionState Reprogramming
      {
         get { return _reprogramming; }
         set { _reprogramming = value; }
      }

      /// <summary>
      /// Gets and sets the percent completion of the firmware _reprogramming operation.
      /// </summary>
      public uint UploadPercent
      {
         get { return _uploadPercent; }
         set { _uploadPercent = value; }
      }

      /// <summary>
      /// Gets and sets the state indicating whether the restarting process for the AVR of the
      /// Uniti has been successful.
      /// </summary>
      public ActionState Restarting
      {
         get { return _restarting; }
         set { _restarting = value; }
      }

      /// <summary>
      /// Gets and sets the count of lines sent to unit during _reprogramming
      /// </summary>
      public uint LinesSent
      {
         get { return _linesSent; }
         set { _linesSent = value; }
      }

      /// <summary>
      /// Gets and sets the retry count of the number of retries encountered during _reprogramming, this
      /// is incremented each time an invalid response is received from the unit.
      /// </summary>
      public uint Retries
      {
         get { return _retries; }
         set { _retries = value; }
      }

      /// <summary>
      /// Gets and sets the state indicating whether the current activity on AVR has been cancelled
      /// </summary>
      public bool Cancelled
      {
         get { return _cancelled; }
         set { _cancelled = value; }
      }

      /// <summary>
      /// Resets the upload statistics in preparation for a new upgrade being performed (or re-performed)
      /// </summary>
      public void ResetUploadStats()
      {
         // Leaves Cancelled, the IP details and the firmware selection untouched.
         _reprogramming = ActionState.Pending;
         _uploadPercent = 0;
         _restarting = ActionState.Pending;
         _linesSent = 0;
         _retries = 0;
      }

      static void TestMain()
      {
         // Prints every ordered pair of FIRMWARE_TESTS through the comparer. Only the Name of each
         // DirectoryInfo is read, so the folders need not exist.
         for (int i = 0; i < FIRMWARE_TESTS.Length; i++)
         {
            for (int j = 0; j < FIRMWARE_TESTS.Length; j++)
            {
               System.IO.DirectoryInfo a = new System.IO.DirectoryInfo(@"C:\" + FIRMWARE_TESTS[i]);
               System.IO.DirectoryInfo b = new System.IO.DirectoryInfo(@"C:\" + FIRMWARE_TESTS[j]);
               System.Console.WriteLine("a: " + FIRMWARE_TESTS[i] + " > b: " + FIRMWARE_TESTS[j] + " = " + COMPARE_FIRMWARE_VERSIONS.Compare(a, b));
            }
         }
      }

      private class FirmwareVersionComparer : Comparer<System.IO.DirectoryInfo>
      {
         /// <summary>
         /// Groups: 1 is the text before the version, 2 to 4 are the three numbers, 5 is the text
         /// up to an optional bracketed build, 6 is that bracketed build with 7 its digits, and 8
         /// is the rest. Because group 5 is lazy, a build is captured only when "(" directly
         /// follows the third number, so "1.0.0 (100)" has no build. "1.5 Invalid" and "Early
         /// release" do not match at all.
         /// </summary>
         private static readonly Regex FIRMWARE_VERSION = new Regex(@"^(.*?)([0-9]+)\.([0-9]+)\.([0-9]+)(.*?)(\(([0-9]+)\))?(.*)$");

         /// <summary>
         /// Orders names that hold three dotted numbers by those numbers. When both names carry the
         /// same non-zero build in brackets the order is ascending, otherwise it is descending. So
         /// "1.0.2(101)" comes before "1.0.3(101)", "1.0.10(102)" comes before "1.0.3(101)", and
         /// "2.0.0 Final" comes before "1.1.0 Next". Build values only pick the direction; they
         /// never rank two names themselves.
         /// </summary>
         public override int Compare(System.IO.DirectoryInfo firmwareVersionA, System.IO.DirectoryInfo firmwareVersionB)
         {
            int result;
            Match matchA = FIRMWARE_VERSION.Match(firmwareVersionA.Name);
            Match matchB = FIRMWARE_VERSION.Match(firmwareVersionB.Name);
            // Names without three dotted numbers are compared as whole strings under the current
            // culture's rules.
            if (!matchA.Success || !matchB.Success)
            {
               result = firmwareVersionA.Name.CompareTo(firmwareVersionB.Name);
            }
            else
            {
               int majorVersionA, minorVersionA, patchVersionA, buildVersionA;
               int majorVersionB, minorVersionB, patchVersionB, buildVersionB;
               // A missing build on either side, or build digits too large for an int, makes both
               // builds zero and so selects the descending branch. An explicit "(0)" is treated
               // the same way.
               if (matchA.Groups[6].Length == 0 || matchB.Groups[6].Length == 0 || !int.TryParse(matchA.Groups[7].Value, out buildVersionA) || !int.TryParse(matchB.Groups[7].Value, out buildVersionB))
               {
                  buildVersionA = 0;
                  buildVersionB = 0;
               }
               // The digit groups can only fail to parse on int overflow; such names fall back to
               // whole-name order.
               if (!int.TryParse(matchA.Groups[2].Value, out majorVersionA) || !int.TryParse(matchA.Groups[3].Value, out minorVersionA) || !int.TryParse(matchA.Groups[4].Value, out patchVersionA) ||
                  !int.TryParse(matchB.Groups[2].Value, out majorVersionB) || !int.TryParse(matchB.Groups[3].Value, out minorVersionB) || !int.TryParse(matchB.Groups[4].Value, out patchVersionB))
               {
                  result = firmwareVersionA.Name.CompareTo(firmwareVersionB.Name);
               }
               else
               {
                  if (buildVersionA != 0 && buildVersionB != 0 && buildVersionA == buildVersionB)
                  {
                     // All parsed values are non-negative, so these differences cannot overflow.
                     result = majorVersionA - majorVersionB;
                     if (result == 0)
                     {
                        result = minorVersionA - minorVersionB;
                     }
                     if (result == 0)
                     {
                        result = patchVersionA - patchVersionB;
                     }
                  }
                  else
                  {
                     // Descending: the higher version sorts first.
                     result = majorVersionB - majorVersionA;
                     if (result == 0)
                     {
                        result = minorVersionB - minorVersionA;
                     }
                     if (result == 0)
                     {
                        result = patchVersionB - patchVersionA;
                     }
                  }
                  if(result == 0)
                  {
                     // Ties on the numbers are broken by the remaining text, build brackets
                     // included. So "1.0.0(100) Fred" and "1.00.000(100) Fred" compare equal.
                     result = (matchA.Groups[1].Value + matchA.Groups[5].Value + matchA.Groups[6].Value + matchA.Groups[8].Value).CompareTo
                        ((matchB.Groups[1].Value + matchB.Groups[5].Value + matchB.Groups[6].Value + matchB.Groups[8].Value));
                  }
               }
            }
            return result;
         }
      }
   }
}
