/*
 * Wraps one LiteDB collection of T for create, read, update, upsert and delete. The parameterless
 * constructor opens the app's default database file, whose path comes from the platform IDirectory
 * service, and stamps the app build number as its user version. The path-taking constructor opens
 * a named database and, for one fixed name, registers a custom BSON mapping for
 * DeviceParameterItem. Subclasses reach the collection through the protected field and override
 * the virtual CRUD methods, while Instance hands out one shared object per T.
 */
namespace QuabeTro.Services.Database
{
    using System;
    using System.Collections.Generic;
    using LiteDB;
    using NLog;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using DranoDor.DeviceMenu.Models;
    using QuabeTro.Models;

    public class LiteDBService<T>
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Collection for T, set by both constructors and used by every CRUD method.
        /// </summary>
        protected ILiteCollection<T> _collection;

        /// <summary>
        /// Set only by the parameterless constructor, and the only database that Dispose closes.
        /// </summary>
        private LiteDatabase _database;

        /// <summary>
        /// Static fields in a generic class exist once per closed type, so each T has its own
        /// singleton and its own lock.
        /// </summary>
        private static LiteDBService<T> instance = null;
        private static readonly object padlock = new object();

        public static LiteDBService<T> Instance
        {
            get
            {
                // The lock makes concurrent first calls create only one instance; later calls
                // still take the lock before returning it.
                lock (padlock)
                {
                    if (instance == null)
                    {
                        // This is always the base type built with the parameterless constructor,
                        // so it opens the default database.
                        instance = new LiteDBService<T>();
                    }
                    return instance;
                }
            }
        }

        public void Dispose()
        {
            if (this._database != null)
                this._database.Dispose();
        }

        public LiteDBService()
        {
            // Asks the platform-specific IDirectory implementation registered with Xamarin.Forms
            // DependencyService for the default database file path.
            var x = DependencyService.Get<IDirectory>().GetDatabasePath();
            logger.Debug("Database Path: " + x);


            // Upgrade lets LiteDB convert a data file written in an older format when opening it.
            var connectionString = new ConnectionString(x)
            {
                Upgrade = true
            };
            // Strings are stored as given: not trimmed, and an empty one not turned into null.
            BsonMapper.Global.TrimWhitespace = false;
            BsonMapper.Global.EmptyStringToNull = false;
            try
            {
                this._database = new LiteDatabase(connectionString);
                // UserVersion records the app build number, so BuildString must parse as an int:
                // "42" stores 42, and non-integer text makes int.Parse throw.
                this._database.UserVersion = int.Parse(AppInfo.BuildString);
            }
            catch (Exception ex)
            {
                logger.Debug("Couldn't create Database from connectionString with Upgrade flag, trying again without...");
                // Any exception from the attempt above, including one from int.Parse, ends up
                // here. This retry has no handler, so a second failure leaves the constructor.
                this._database = new LiteDatabase(x);
                this._database.UserVersion = int.Parse(AppInfo.BuildString);
            }


            // GetCollection without a name uses a collection named after T, so each entity type
            // lives in its own collection.
            this._collection = _database.GetCollection<T>();
        }

        public LiteDBService(string databasePath)
        {
            
            
            // Opens the file under the given name without the Upgrade option and without setting
            // UserVersion; the database object is held only in this local.
            var db = new LiteDatabase(DependencyService.Get<IDirectory>().GetDatabasePath(databasePath));
            this._collection = db.GetCollection<T>();
            // Only this one fixed database name gets the custom DeviceParameterItem mapping, and
            // it is registered before any document is read through this service.
            if (databasePath == "54dff18a-7529-4fec-a937-9718df7a3a2f")
            {
                this.registerDeviceParameterItem(db);
            }
            
            
        }


        public void DeleteDatabase()
        {

            // Resolves the same fixed name used in the path constructor, regardless of T and of
            // which database this instance opened.
            var path = DependencyService.Get<IDirectory>().GetDatabasePath("54dff18a-7529-4fec-a937-9718df7a3a2f");
            DependencyService.Get<IDirectory>().DeleteFile(path);
    }

        /// <summary>
        /// Registers serializer and deserializer delegates for DeviceParameterItem on the global
        /// BsonMapper, so they apply wherever LiteDB in this process maps that type. It then sets
        /// the given database's UserVersion to 1.
        /// </summary>
        public void registerDeviceParameterItem(LiteDatabase db)
        {
            BsonMapper.Global.RegisterType<DeviceParameterItem>(
            serialize: (x) =>
            {
                // Scalar fields go at the top level, with ID stored as _id, the document key.
                BsonDocument tmp = new BsonDocument
                {
                    ["Divisor"] = x.Divisor,
                    ["Decimals"] = x.Decimals,
                    ["ThresholdMax"] = x.ThresholdMax,
                    ["ThresholdMin"] = x.ThresholdMin,
                    ["RangeMax"] = x.RangeMax,
                    ["RangeMin"] = x.RangeMin,
                    ["Unit"] = x.Unit,
                    ["Version"] = x.Version,
                    ["AccessLevel"] = x.AccessLevel,
                    ["isEnum"] = x.isEnum,
                    ["ShowOnLowerAccessLevel"] = x.ShowOnLowerAccessLevel,
                    ["ShowOnParameterTabPage"] = x.ShowOnParameterTabPage,
                    ["ShowOnAnalysisTabPage"] = x.ShowOnAnalysisTabPage,
                    ["ShowOnDashboardTabPage"] = x.ShowOnDashboardTabPage,
                    ["Description"] = x.Description,
                    ["Name"] = x.Name,
                    ["_id"] = x.ID,
                    ["PositionIndex"] = x.PositionIndex,




                };

                // Register details become a nested document, and DataType and RegisterType are
                // stored as their enum names rather than numbers.
                BsonDocument modbusRegister = new BsonDocument
                {
                    ["_id"] = x.ModbusRegisterItem.ID,
                    ["DataType"] = x.ModbusRegisterItem.DataType.ToString(),
                    ["RegisterType"] = x.ModbusRegisterItem.RegisterType.ToString(),
                    ["RegisterAddress"] = x.ModbusRegisterItem.RegisterAddress,
                    ["RegisterLength"] = x.ModbusRegisterItem.RegisterLength,
                    ["BitStart"] = x.ModbusRegisterItem.BitStart,
                    ["BitStop"] = x.ModbusRegisterItem.BitStop
                    


                };


                // The Enums array is written only for enum parameters; other items get no Enums
                // field at all.
                if (x.isEnum)
                {
                    BsonArray enums = new BsonArray();
                    foreach (var item in x.Enums)
                    {
                        enums.Add(new BsonDocument
                        {
                            ["Name"] = item.Name,
                            ["Value"] = item.Value
                        });
                    }
                    tmp.Add("Enums", enums);
                }

                // Tile settings become a nested Design document, with TileType again stored by
                // name.
                BsonDocument design = new BsonDocument
                {
                    ["TileColor"] = x.Design.TileColor,
                    ["TileHeight"] = x.Design.TileHeight,
                    ["TileIcon"] = x.Design.TileIcon,
                    ["TileType"] = x.Design.TileType.ToString(),
                    ["TileWidth"] = x.Design.TileWidth
                   



                };

                tmp.Add("ModbusRegisterItem", modbusRegister);
                tmp.Add("Design", design);
                return tmp;
            },
            deserialize: (bson) =>
            {
               
                    var document = bson.AsDocument;
                // Reading mirrors the writer field by field and relies on BsonValue implicit
                // conversions for the scalars. Enum names are parsed back with Enum.Parse ignoring
                // case, so names that differ only in case give the same member.
                var item = new DeviceParameterItem()
                {
                    Divisor = document["Divisor"],
                    Decimals = document["Decimals"],
                    ThresholdMax = document["ThresholdMax"],
                    ThresholdMin = document["ThresholdMin"],
                    RangeMax = document["RangeMax"],
                    RangeMin = document["RangeMin"],
                    isEnum = document["isEnum"],


                    Version = document["Version"],
                    AccessLevel = document["AccessLevel"],
                    ShowOnLowerAccessLevel = document["ShowOnLowerAccessLevel"],
                    ShowOnParameterTabPage = document["ShowOnParameterTabPage"],
                    ShowOnAnalysisTabPage = document["ShowOnAnalysisTabPage"],
                    ShowOnDashboardTabPage = document["ShowOnDashboardTabPage"],
                    ModbusRegisterItem = new DeviceModbusRegisterItem()
                    {
                        ID = document["ModbusRegisterItem"].AsDocument["_id"].AsGuid,
                        DataType = (DATA_TYPE)Enum.Parse(typeof(DATA_TYPE), document["ModbusRegisterItem"].AsDocument["DataType"], true),
                        RegisterType = (REGISTER_TYPE)Enum.Parse(typeof(REGISTER_TYPE), document["ModbusRegisterItem"].AsDocument["RegisterType"], true),
                        RegisterAddress = (int)document["ModbusRegisterItem"].AsDocument["RegisterAddress"],
                        RegisterLength = document["ModbusRegisterItem"].AsDocument["RegisterLength"],
                        BitStart = (int)document["ModbusRegisterItem"].AsDocument["BitStart"],
                        BitStop = (int)document["ModbusRegisterItem"].AsDocument["BitStop"],
                        
                    },
                    Description = document["Description"],
                    Name = document["Name"],
                    ID = document["_id"].AsGuid,

                    PositionIndex = document["PositionIndex"],
                    



                    Design = new DesignProperty()
                    {
                        TileColor = document["Design"].AsDocument["TileColor"],
                        TileHeight = document["Design"].AsDocument["TileHeight"],
                        TileIcon = document["Design"].AsDocument["TileIcon"],
                        TileType = (TILE_TYPE)Enum.Parse(typeof(TILE_TYPE), document["Design"].AsDocument["TileType"].AsString,true),
                        TileWidth = document["Design"].AsDocument["TileWidth"],
                        
                    }
                };

                // Unit is stored as text; text that parses as a non-empty Guid is kept as that
                // Guid's text, any other text as it is.
                if (Guid.TryParse(document["Unit"].AsString, out Guid g))
                {
                    if(g != Guid.Empty)
                    {
                        item.Unit = g.ToString();
                    }
                    else
                    {
                        item.Unit = document["Unit"];
                    }
                }
                else
                {
                    item.Unit = document["Unit"];
                }


                // isEnum decides whether Enums is read; when it is false, Enums stays null rather
                // than becoming an empty list.
                var isEnum = document["isEnum"].AsBoolean;
                    List<ParameterEnum> enums = null;
                if (isEnum)
                {

                
                    var arEnums = document["Enums"].AsArray;
                    enums = new List<ParameterEnum>();

                    foreach (var enumm in arEnums)
                    {
                        enums.Add(new ParameterEnum()
                        {
                            Name = enumm.AsDocument["Name"],
                            Value = enumm.AsDocument["Value"]
                        });
                    }

                }

                item.Enums = enums;

                return item;
            }
             );

            db.UserVersion = 1;
        }

        /// <summary>
        /// Returns the key LiteDB reports for the inserted document, converted to int.
        /// </summary>
        public virtual int CreateItem(T item)
        {
            return _collection.Insert(item);
        }

        public virtual T UpdateItem(T item)
        {
            // Update reports whether a document with the item's key was found. That flag is
            // dropped, and the item is returned either way.
            var d = _collection.Update(item);



            return item;
        }

        public virtual T UpsertItem(T item)
        {
            // Upsert inserts when no document has the key and replaces the document otherwise. Its
            // result is dropped, and the argument is returned unchanged.
            var s = _collection.Upsert(item);



            return item;
        }


        public virtual bool DeleteItem(int id)
        {
            // The int is compared with stored _id values, so it matches only documents whose key
            // is that int.
            return _collection.Delete(id);
        }

        public virtual IEnumerable<T> ReadAllItems()
        {
            // FindAll returns every document in the collection, mapped back to T.
            var result = _collection.FindAll();


            return result;
        }
    }
}
