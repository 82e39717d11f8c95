/*
 * Holds static RFID regulatory data as two tables. The first gives each frequency regulation its
 * fixed channel plan in MHz, or marks it as frequency hopping with no selectable channels. The
 * second pairs two-letter country codes with the regulations allowed there, with optional usage
 * notes. GetRfidRegulationsByCountry filters the pairs by code and keeps only the regulation
 * values, in the order the pairs were added. Both tables are getters that build new lists on every
 * read, so no state is shared between callers and no call order is needed.
 */
using HarmonyCommon.Enums;
using HarmonyCommon.Models.Rfid;
using System.Collections.Generic;
using System.Linq;

namespace HarmonyCommon.Constants
{
    /// <summary>
    /// The class holds no fields. Its data lives in two getters that allocate new lists on each
    /// access. A caller can sort, filter or change what it receives without affecting later reads.
    /// The cost is that every read rebuilds all entries. For example, each call to
    /// GetRfidRegulationsByCountry rebuilds the whole country table before filtering it.
    /// </summary>
    public static class RfidRegulatory
    {
        /// <summary>
        /// Frequency regulations including information of valid channels on regulations 
        /// which allowes channel selection.
        /// </summary>
        /// <remarks>
        /// Can be used to verify against RFID reader information on supported frequencies and add
        /// allowed channels to that reader
        /// </remarks>
        public static List<FrequencyRegulationConfiguration> FrequencyRegulations => new List<FrequencyRegulationConfiguration>
            {
                new FrequencyRegulationConfiguration   // ETSI EN 302 208 (865-868), Europe
                {
                    // This ETSI plan sets the spacing that other entries reuse. The channels are
                    // 600 kHz apart: 865.7 + 3 × 0.6 = 867.5. Vietnam_866 takes the last three of
                    // these values (866.3, 866.9, 867.5), and India_865_3Channels_SoltaLin takes
                    // the first three. Entries with AllowChannelSelection false never assign
                    // ChannelsInMhz, so it keeps the model's default. The three ETSI 916 entries
                    // below are nested prefixes of one plan spaced 1.2 MHz apart: the 2-channel
                    // plan is 916.3 and 917.5, and the 3- and 4-channel plans add 918.7 and then
                    // 919.9.
                    FrequencyRegulation = FrequencyRegulationEnum.Etsi302208_865,
                    ///<remarks> 
                    /// ETSI frequency regulation contains four fully interoperable channels 
                    /// see page 4 in source
                    /// https://www.etsi.org/deliver/etsi_en/302200_302299/302208/01.04.01_60/en_302208v010401p.pdf
                    ///</remarks>
                    AllowChannelSelection = true, 
                    ChannelsInMhz = new List<decimal>
                    {
                        865.7M,
                        866.3M,
                        866.9M,
                        867.5M
                    }
                },
                new FrequencyRegulationConfiguration   // ETSI EN 302 208 (916-921 - 2 Channels), Italy
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Etsi302208_916_2Channel,
                    AllowChannelSelection = true, 
                    ChannelsInMhz = new List<decimal>
                    {
                        916.3M,
                        917.5M
                    }
                },
                new FrequencyRegulationConfiguration   // ETSI EN 302 208 (916-921 - 3 Channels), France
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Etsi302208_916_3Channel,
                    AllowChannelSelection = true, 
                    ChannelsInMhz = new List<decimal>
                    {
                        916.3M,
                        917.5M,
                        918.7M
                    }
                },
                new FrequencyRegulationConfiguration   // ETSI EN 302 208 (916-921 - 4 Channels), Norway
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Etsi302208_916_4Channel,
                    AllowChannelSelection = true, 
                    ChannelsInMhz = new List<decimal>
                    {
                        916.3M,
                        917.5M,
                        918.7M,
                        919.9M
                    }
                },
                new FrequencyRegulationConfiguration  // FCC Part 15.247B (902-928), US and other North America countries
                {
                    FrequencyRegulation = FrequencyRegulationEnum.FccSection15_247_B,
                    AllowChannelSelection = false   // frequency hopping
                },
                new FrequencyRegulationConfiguration  // Japan Low Power (916-921 - 13 Channels)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Japan_916_LowPower,
                    AllowChannelSelection = true, 
                    ChannelsInMhz = new List<decimal>
                    {
                        916.8M,
                        918.0M,
                        919.2M,
                        920.4M,
                        920.6M,
                        920.8M,
                        921.0M,
                        921.2M,
                        921.4M,
                        921.6M,
                        921.8M,
                        922.0M,
                        922.2M
                    }
                },
                new FrequencyRegulationConfiguration  // Japan High Power (916-921 - 4 Channels)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Japan_916_HighPower,
                    AllowChannelSelection = true,
                    ChannelsInMhz = new List<decimal>
                    {
                        916.8M,
                        918.0M,
                        919.2M,
                        920.4M,
                    }
                },
                new FrequencyRegulationConfiguration   // Algeria (865-868)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Algeria_870,
                    AllowChannelSelection = false   // frequency hopping
                },
                new FrequencyRegulationConfiguration  // Australia High Power (920-926)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Australia_920_HighPower,
                    AllowChannelSelection = false   // frequency hopping
                },
                new FrequencyRegulationConfiguration  // Bahrain (920-925)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Bahrain_920,
                    AllowChannelSelection = false   // frequency hopping
                },
                new FrequencyRegulationConfiguration  // Bangladesh (920-925)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Bangladesh_925,
                    AllowChannelSelection = false   // frequency hopping
                },
                new FrequencyRegulationConfiguration   // Brazil (902-907 + 915-928)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Brazil_902,
                    AllowChannelSelection = false   // frequency hopping
                },
                new FrequencyRegulationConfiguration   // Chile High Power (916.5-924)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Chile_913_HighPower,
                    AllowChannelSelection = false   // frequency hopping
                },
                new FrequencyRegulationConfiguration  // China (920.6-924.4 - 16 Channels)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.China_920,
                    /// <remarks> 
                    /// According to reader manuals, the 16 channels can be selected 
                    /// by passing the channel index values 1-16; referring to the channel range 920.625-924.375 MHz
                    /// </remarks>
                    AllowChannelSelection = true, 
                    ChannelsInMhz = new List<decimal>
                    {
                        920.625M,
                        920.875M,
                        921.125M,
                        921.375M,
                        921.625M,
                        921.875M,
                        922.125M,
                        922.375M,
                        922.625M,
                        922.875M,
                        923.125M,
                        923.375M,
                        923.625M,
                        923.875M,
                        924.125M,
                        924.375M
                    }
                },
                new FrequencyRegulationConfiguration   // Colombia (915-928)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Colombia_915,
                    AllowChannelSelection = false   // frequency hopping
                },
                new FrequencyRegulationConfiguration   // Ghana (866-869)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Ghana_866,
                    AllowChannelSelection = false   // frequency hopping
                },
                new FrequencyRegulationConfiguration   // Ghana (917-919)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Ghana_920,
                    AllowChannelSelection = false   // frequency hopping
                },
                new FrequencyRegulationConfiguration   // India Zebra (865-867)
                {
                    // FEIG ISC.MU102-A / "Indien ZEBRA (865-867)" in harmony config files
                    FrequencyRegulation = FrequencyRegulationEnum.India_865_3Channels_Zebra,
                    AllowChannelSelection = true, 
                    ChannelsInMhz = new List<decimal>
                    {
                        865.4M,
                        866.0M,
                        866.6M,
                    }
                },
                new FrequencyRegulationConfiguration   // India Zebra Handheld (865-867)
                {
                    // Zebra RFD40: Indian LBT (IND_ZEBRA_LBT_FRQ_HHD)
                    FrequencyRegulation = FrequencyRegulationEnum.India_865_3Channels_ZebraHandheld,
                    AllowChannelSelection = true,
                    ChannelsInMhz = new List<decimal>
                    {
                        865.4M,
                        866.0M,
                        866.6M,
                    }
                },
                new FrequencyRegulationConfiguration   // India SoltaLin (865.7-867.5)
                {
                    // SoltaLin FSE8: Indian High Power (1-3 selects 865.7-867.5 MHz)
                    FrequencyRegulation = FrequencyRegulationEnum.India_865_3Channels_SoltaLin,
                    AllowChannelSelection = true,
                    ChannelsInMhz = new List<decimal>
                    {
                        865.7M,
                        866.3M,
                        866.9M
                    }
                },
                new FrequencyRegulationConfiguration   // India Impinj (865-867)
                {
                    // Zebra FX7500 / Impinj R700 / "Indien IMPINJ (865-867)" in harmony config files
                    FrequencyRegulation = FrequencyRegulationEnum.India_865_4Channels_Impinj,
                    ///<remarks>
                    /// Impinj R700 reader supports 4 channels (option 1-4 in GPI OP)
                    /// see OD00100_810_RevA-FX7500_Hardware_Integration_Guide.pdf (p.53)
                    /// for channel options and FX_Series_Programmer_Guide (p.105) for used select values
                    ///</remarks>
                    AllowChannelSelection = true, 
                    ChannelsInMhz = new List<decimal>
                    {
                        865.1M,
                        865.7M,
                        866.3M,
                        866.9M,
                    }
                },
                new FrequencyRegulationConfiguration   // Indonesia (920-923)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Indonesia_923,
                    AllowChannelSelection = false   // frequency hopping
                },
                new FrequencyRegulationConfiguration   // Israel (915.5-917.5)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Israel_915,
                    AllowChannelSelection = false   // frequency hopping
                },
                new FrequencyRegulationConfiguration   // Hong Kong (920-925)
                {
                    // Zebra FX9600 & FEIG ISC.MU102-A
                    FrequencyRegulation = FrequencyRegulationEnum.HongKong_920,
                    AllowChannelSelection = false   // frequency hopping
                },
                new FrequencyRegulationConfiguration   // Korea High Power (917-923.5)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Korea_923_HighPower,
                    AllowChannelSelection = false   // frequency hopping
                },
                new FrequencyRegulationConfiguration   // Laos (865-868)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Laos_866,
                    AllowChannelSelection = true, 
                    ChannelsInMhz = new List<decimal>
                    {
                        866.3M,
                        866.9M,
                        867.5M,
                        868.1M,
                        868.7M
                    }
                },
                new FrequencyRegulationConfiguration   // Laos (920-925)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Laos_923,
                    AllowChannelSelection = false   // frequency hopping
                },
                new FrequencyRegulationConfiguration   // Malaysia (919-923)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Malaysia_919,
                    AllowChannelSelection = false   // frequency hopping
                },
                new FrequencyRegulationConfiguration   // Morocco Low Power (863-868)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Morocco_867_LowPower,
                    AllowChannelSelection = false   // frequency hopping
                },
                new FrequencyRegulationConfiguration   // Morocco High Power (865-869)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Morocco_865_HighPower,
                    AllowChannelSelection = false   // frequency hopping
                },
                new FrequencyRegulationConfiguration   // New Zealand (921.5-928)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.NewZealand_920,
                    AllowChannelSelection = false   // frequency hopping
                },
                new FrequencyRegulationConfiguration   // Peru (915-928)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Peru_915,
                    AllowChannelSelection = false   // frequency hopping
                },
                new FrequencyRegulationConfiguration   // Philippines (918.5-920 - 4 Channels)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Philippines_918,
                    AllowChannelSelection = true, 
                    ChannelsInMhz = new List<decimal>
                    {
                        918.25M,
                        918.75M,
                        919.25M,
                        919.75M
                    }
                },
                new FrequencyRegulationConfiguration   // Singapore (922-925)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Singapore_920_HighPower,
                    AllowChannelSelection = false   // frequency hopping
                },
                new FrequencyRegulationConfiguration   // South Africa (916.5-917.5 + 918.5-919.5)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.SouthAfrica_916,
                    AllowChannelSelection = false   // frequency hopping
                },
                new FrequencyRegulationConfiguration   // Taiwan (920.5-926.5 + 922-928)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Taiwan_922,
                    AllowChannelSelection = false   // frequency hopping
                },
                new FrequencyRegulationConfiguration   // Thailand (920-925)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Thailand_920,
                    AllowChannelSelection = false   // frequency hopping
                },
                new FrequencyRegulationConfiguration   // Uruguay (902-907 + 915-928)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Uruguay_902,
                    AllowChannelSelection = false   // frequency hopping
                },
                new FrequencyRegulationConfiguration   // Venezuela (922-925)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Venezuela_922,
                    AllowChannelSelection = false   // frequency hopping
                },
                new FrequencyRegulationConfiguration   // Vietnam Broad (865.5-867 + 866.3-866.9)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Vietnam_866,
                    AllowChannelSelection = true,
                    ChannelsInMhz = new List<decimal>
                    {
                        866.3M,
                        866.9M,
                        867.5M,
                    }
                },
                new FrequencyRegulationConfiguration   // Vietnam Restricted (918-923)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Vietnam_918,
                    AllowChannelSelection = false   // frequency hopping
                },
                new FrequencyRegulationConfiguration   // Vietnam Wide (920-925)
                {
                    FrequencyRegulation = FrequencyRegulationEnum.Vietnam_920,
                    AllowChannelSelection = false   // frequency hopping
                }
            };

        /// <summary>
        /// Country and supported frequency regulation combinations. Including informations about specific
        /// license requirements or restrictions to a country/region.
        /// Source for regulation/country compatibility: 
        /// https://idsupra.com/wp-content/uploads/2024/10/Zebra-MC9500-International-Legal-Usage-Guide.pdf
        /// </summary>
        public static List<CountryRegulationCombination> CountryRegulationCombinations
        {
            // The rows are appended in a fixed order, and GetRfidRegulationsByCountry keeps that
            // order. Moving a row therefore changes the order in which a country's regulations are
            // returned. Rows for the same country do not need to be next to each other.
            get
            {
                // A new list is built on each read, so the caller owns the returned list. Changes
                // made to it are lost on the next access.
                List<CountryRegulationCombination> returnList = new List<CountryRegulationCombination>();
                // Every code in Countries.Etsi is paired with the 865 MHz ETSI regulation, and no
                // note is added. FindAll in the lookup keeps every matching row. A code that also
                // appears in another shared list, or in an explicit row below, therefore yields
                // one regulation per row, including repeats.
                returnList.AddRange(Countries.Etsi.Select(country => new CountryRegulationCombination
                {
                    CountryIso3166 = country,
                    FrequencyRegulation = FrequencyRegulationEnum.Etsi302208_865
                }));
                // This uses the same regulation as the block above, but each row carries the
                // license note. A country found here should not also be in Countries.Etsi, or it
                // gets two identical regulation values that differ only in AdditionalInformation.
                returnList.AddRange(Countries.Etsi302208_865_LicenseRequired.Select(country =>
                    new CountryRegulationCombination
                    {
                        CountryIso3166 = country,
                        FrequencyRegulation = FrequencyRegulationEnum.Etsi302208_865,
                        AdditionalInformation = "License required" // Febus firmware 3.0.1
                    }));
                // Turkey is added by hand rather than through a shared list, because it needs its
                // own note. A lookup for "TR" returns Etsi302208_865 once from this row, plus one
                // more for each shared list above that happens to contain TR.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "TR",  // Turkey
                    FrequencyRegulation = FrequencyRegulationEnum.Etsi302208_865,
                    AdditionalInformation = "Indoor use only"   // Febus firmware 3.0.1
                });
                // Codes in this list receive the 2-channel ETSI 916 plan, which is 916.3 and 917.5
                // MHz. No note is attached.
                returnList.AddRange(Countries.Etsi302208_916_2Channel.Select(country => new CountryRegulationCombination
                {
                    CountryIso3166 = country,
                    FrequencyRegulation = FrequencyRegulationEnum.Etsi302208_916_2Channel
                }));
                // Codes in this list receive the 3-channel ETSI 916 plan, which is 916.3, 917.5
                // and 918.7 MHz.
                returnList.AddRange(Countries.Etsi302208_916_3Channel.Select(country => new CountryRegulationCombination
                {
                    CountryIso3166 = country,
                    FrequencyRegulation = FrequencyRegulationEnum.Etsi302208_916_3Channel
                }));
                // France gets an explicit 3-channel row that carries the deployment declaration
                // note. If Countries.Etsi302208_916_3Channel also lists FR, a lookup for "FR"
                // returns Etsi302208_916_3Channel twice: once without a note and once from this
                // row.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "FR",  // France
                    FrequencyRegulation = FrequencyRegulationEnum.Etsi302208_916_3Channel,
                    AdditionalInformation = "Users must declare deployments to ANFR (www.anfr.fr)"  // "Regulation notice" in Rfid Configurator
                });
                // Each code in Countries.NorthAmerica maps to the FCC regulation. That entry uses
                // frequency hopping, so no channel list is offered for these countries.
                returnList.AddRange(Countries.NorthAmerica.Select(country => new CountryRegulationCombination
                {
                    CountryIso3166 = country,
                    FrequencyRegulation = FrequencyRegulationEnum.FccSection15_247_B
                }));
                // Japan has two rows, and the low-power one comes first. A lookup for "JP"
                // therefore yields [Japan_916_LowPower, Japan_916_HighPower]. The low-power plan
                // has 13 channels: four at 1.2 MHz spacing (916.8 to 920.4), then nine at 0.2 MHz
                // spacing (920.6 to 922.2).
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "JP",  // Japan
                    FrequencyRegulation = FrequencyRegulationEnum.Japan_916_LowPower
                });
                // The high-power plan is the first four low-power channels, 916.8, 918.0, 919.2
                // and 920.4 MHz. Its note states when a license is needed.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "JP",  // Japan
                    FrequencyRegulation = FrequencyRegulationEnum.Japan_916_HighPower,
                    AdditionalInformation = "License required when using without Listen Before Talk (LBT)"  // Febus firmware 3.0.1
                });
                // Algeria_870 is a frequency-hopping entry in FrequencyRegulations, so it has no
                // channel list.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "DZ",  // Algeria
                    FrequencyRegulation = FrequencyRegulationEnum.Algeria_870
                });
                // Australia has two rows, low power then high power. Australia_918_LowPower has no
                // entry in FrequencyRegulations, so a search of that table for it finds nothing.
                // Australia_920_HighPower is a frequency-hopping entry.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "AU",  // Australia
                    // Sources: Zebra Legal Guide & Febus Firmware 3.0.1
                    FrequencyRegulation = FrequencyRegulationEnum.Australia_918_LowPower
                });
                // The high-power Australian regulation is frequency hopping in
                // FrequencyRegulations, so this row offers no channel list.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "AU",  // Australia
                    // Sources: Zebra Legal Guide & Febus Firmware 3.0.1
                    FrequencyRegulation = FrequencyRegulationEnum.Australia_920_HighPower
                });
                // Bahrain has a single frequency-hopping regulation and no note.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "BH",  // Bahrain
                    FrequencyRegulation = FrequencyRegulationEnum.Bahrain_920
                });
                // Bangladesh has a single frequency-hopping regulation and no note.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "BD",  // Bangladesh
                    FrequencyRegulation = FrequencyRegulationEnum.Bangladesh_925
                });
                // Brazil maps to Brazil_902. Its table entry uses frequency hopping across the two
                // bands named in that entry's comment.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "BR",  // Brazil
                    FrequencyRegulation = FrequencyRegulationEnum.Brazil_902
                });
                // Neither Brunei regulation, Brunei_866_LowPower nor Brunei_923_HighPower, has an
                // entry in FrequencyRegulations. Code that joins this table to
                // FrequencyRegulations gets no channel data for "BN".
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "BN",  // Brunei
                    // Sources: Zebra Legal Guide & Febus Firmware 3.0.1
                    FrequencyRegulation = FrequencyRegulationEnum.Brunei_866_LowPower
                });
                // This is the second Brunei row. A lookup for "BN" returns the low-power
                // regulation first and this high-power one second.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "BN",  // Brunei
                    FrequencyRegulation = FrequencyRegulationEnum.Brunei_923_HighPower
                });
                // Chile_915_LowPower has no entry in FrequencyRegulations. The high-power row
                // after it maps to a frequency-hopping entry. A lookup for "CL" yields the
                // low-power regulation first.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "CL",  // Chile
                    // Sources: Zebra Legal Guide & Febus Firmware 3.0.1
                    FrequencyRegulation = FrequencyRegulationEnum.Chile_915_LowPower
                });
                // Chile_913_HighPower is marked as frequency hopping in FrequencyRegulations, so
                // it has no channel list.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "CL",  // Chile
                    FrequencyRegulation = FrequencyRegulationEnum.Chile_913_HighPower
                });
                // China's plan has 16 channels spaced 250 kHz apart. It runs from 920.625 to
                // 924.375 MHz, because 920.625 + 15 × 0.25 = 924.375. The channel at list position
                // k (counting from zero) matches the reader index k + 1 described in that entry's
                // remark.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "CN",  // China
                    FrequencyRegulation = FrequencyRegulationEnum.China_920
                });
                // Colombia has a single frequency-hopping regulation and no note.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "CO",  // Colombia
                    FrequencyRegulation = FrequencyRegulationEnum.Colombia_915
                });
                // Ghana has two frequency-hopping rows, one in the 866 MHz band and one in the 920
                // MHz band. A lookup for "GH" returns them in that order.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "GH",  // Ghana
                    FrequencyRegulation = FrequencyRegulationEnum.Ghana_866
                });
                // This is the second Ghana row, for the 920 MHz band. Like the first, it has no
                // channel list.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "GH",  // Ghana
                    FrequencyRegulation = FrequencyRegulationEnum.Ghana_920
                });
                // India has three rows, so a lookup for "IN" yields Zebra, SoltaLin and Impinj in
                // that order. This first plan is 865.4, 866.0 and 866.6 MHz, again 600 kHz apart,
                // but offset 0.3 MHz below the SoltaLin values.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "IN",  // India
                    // 865-867: Zebra RFD90 / Zebra FX9600 & FEIG ISC.MU102-A
                    FrequencyRegulation = FrequencyRegulationEnum.India_865_3Channels_Zebra
                });
                // The SoltaLin plan is 865.7, 866.3 and 866.9 MHz, which is the ETSI 865 MHz
                // spacing without its last channel. The India handheld regulation has no row here,
                // so a lookup for IN does not return it.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "IN",  // India
                    // 865.7-866.9: Zebra RFD40 and SoltaLin
                    FrequencyRegulation = FrequencyRegulationEnum.India_865_3Channels_SoltaLin
                });
                // The Impinj plan adds 865.1 MHz in front of the SoltaLin channels, which makes
                // four channels 600 kHz apart.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "IN",  // India
                    // 865-867: Zebra FX7500 & Impinj R700
                    FrequencyRegulation = FrequencyRegulationEnum.India_865_4Channels_Impinj
                });
                // Indonesia has a single frequency-hopping regulation and no note.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "ID",  // Indonesia
                    FrequencyRegulation = FrequencyRegulationEnum.Indonesia_923
                });
                // Israel has a single frequency-hopping regulation and no note.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "IL",  // Israel
                    FrequencyRegulation = FrequencyRegulationEnum.Israel_915
                });
                // Hong Kong has a single frequency-hopping regulation and no note.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "HK",  // Hong Kong
                    FrequencyRegulation = FrequencyRegulationEnum.HongKong_920
                });
                // Korea_917_LowPower has no entry in FrequencyRegulations. Only the high-power row
                // that follows maps to a table entry, and that entry is frequency hopping. A
                // lookup for "KR" returns the low-power regulation first.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "KR",  // Korea
                    // Sources: Zebra Legal Guide & Febus Firmware 3.0.1
                    FrequencyRegulation = FrequencyRegulationEnum.Korea_917_LowPower
                });
                // This is the second Korea row, for high power. It maps to a frequency-hopping
                // entry with no channel list.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "KR",  // Korea
                    FrequencyRegulation = FrequencyRegulationEnum.Korea_923_HighPower
                });
                // Laos pairs a selectable plan with a hopping one. Laos_866 lists five channels
                // 600 kHz apart, 866.3 to 868.7 (866.3 + 4 × 0.6). Laos_923 is frequency hopping.
                // A lookup for "LA" returns them in this order.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "LA",  // Laos
                    FrequencyRegulation = FrequencyRegulationEnum.Laos_866
                });
                // This is the second Laos row. Laos_923 is frequency hopping and has no channel
                // list.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "LA",  // Laos
                    FrequencyRegulation = FrequencyRegulationEnum.Laos_923
                });
                // Malaysia's single row carries a note that ties licensing to transmit power.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "MY",  // Malaysia
                    FrequencyRegulation = FrequencyRegulationEnum.Malaysia_919,
                    AdditionalInformation = "License required for power above 2W ERP with MCMC (www.cmc.gov.my)"
                });
                // Both Morocco rows map to frequency-hopping entries. A lookup for "MA" yields the
                // low-power regulation before the high-power one.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "MA",  // Morocco
                    FrequencyRegulation = FrequencyRegulationEnum.Morocco_867_LowPower
                });
                // This is the second Morocco row, for high power. It also maps to a
                // frequency-hopping entry.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "MA",  // Morocco
                    FrequencyRegulation = FrequencyRegulationEnum.Morocco_865_HighPower
                });
                // New Zealand has a single frequency-hopping regulation and no note.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "NZ",  // New Zealand
                    FrequencyRegulation = FrequencyRegulationEnum.NewZealand_920
                });
                // Peru has a single frequency-hopping regulation and no note.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "PE",  // Peru
                    FrequencyRegulation = FrequencyRegulationEnum.Peru_915
                });
                // The Philippines plan has four selectable channels 500 kHz apart: 918.25, 918.75,
                // 919.25 and 919.75 MHz.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "PH",  // Philippines
                    FrequencyRegulation = FrequencyRegulationEnum.Philippines_918
                });
                // Singapore_866_LowPower has no entry in FrequencyRegulations.
                // Singapore_920_HighPower does have an entry there, but no row in this table. A
                // lookup for "SG" therefore returns only the low-power value.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "SG",  // Singapore
                    // Sources: Zebra Legal Guide & Febus Firmware 3.0.1
                    FrequencyRegulation = FrequencyRegulationEnum.Singapore_866_LowPower
                });
                // South Africa has a single frequency-hopping regulation and no note.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "ZA",  // South Africa
                    FrequencyRegulation = FrequencyRegulationEnum.SouthAfrica_916
                });
                // Taiwan's note limits power above 0.5 W ERP to indoor use. The regulation itself
                // is frequency hopping.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "TW",  // Taiwan
                    FrequencyRegulation = FrequencyRegulationEnum.Taiwan_922,
                    AdditionalInformation = "Usage for power above 0.5W ERP only allowed indoor"
                });
                // Thailand's note measures power in EIRP, whereas the Taiwan and Vietnam notes use
                // ERP. The wording is kept as each row states it.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "TH",  // Thailand
                    FrequencyRegulation = FrequencyRegulationEnum.Thailand_920,
                    AdditionalInformation = "License required for power above 0.5W EIRP with NBTC (www.nbtc.go.th)"
                });
                // Uruguay has a single frequency-hopping regulation and no note.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "UY",  // Uruguay
                    FrequencyRegulation = FrequencyRegulationEnum.Uruguay_902
                });
                // Venezuela has a single frequency-hopping regulation and no note.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "VE",  // Venezuela
                    FrequencyRegulation = FrequencyRegulationEnum.Venezuela_922
                });
                // Vietnam has three rows, so a lookup for "VN" yields Vietnam_918, Vietnam_866 and
                // Vietnam_920 in this order. Only Vietnam_866 allows channel selection.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "VN",  // Vietnam
                    FrequencyRegulation = FrequencyRegulationEnum.Vietnam_918,
                    AdditionalInformation = "License required for power above 0.5W ERP"
                });
                // Vietnam_866 offers 866.3, 866.9 and 867.5 MHz, which are the last three channels
                // of the 865 MHz ETSI plan. It carries the same power note as the Vietnam_918 row
                // above.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "VN",  // Vietnam
                    FrequencyRegulation = FrequencyRegulationEnum.Vietnam_866,
                    AdditionalInformation = "License required for power above 0.5W ERP"
                });
                // Vietnam_920 is frequency hopping, and its note limits it to the listed licensed
                // systems.
                returnList.Add(new CountryRegulationCombination
                {
                    CountryIso3166 = "VN",  // Vietnam
                    FrequencyRegulation = FrequencyRegulationEnum.Vietnam_920,
                    // Sources: Zebra Legal Guide & Febus Firmware 3.0.1
                    AdditionalInformation = "Exclusively for licensed intelligent traffic systems/nonstop electronic toll collection (ETC) systems"
                });

                // Norway is appended after all other rows, so it is the last row in the returned
                // list. It receives the full 4-channel ETSI 916 plan, 916.3 to 919.9 MHz at 1.2
                // MHz spacing.
                returnList.Add(
                    new CountryRegulationCombination
                    {
                        CountryIso3166 = "NO", // Norway
                        FrequencyRegulation = FrequencyRegulationEnum.Etsi302208_916_4Channel
                    }
                );
                // The caller receives the list that was just built. Nothing else holds a reference
                // to it.
                return returnList;
            }
        }

        /// <summary>
        /// Returns a filtered list of RFID frequency regulations based on ISO-3166 2-letter country codes.
        /// </summary>
        /// <param name="countryIso3166Code">2-letter ISO-3166 country code</param>
        public static IEnumerable<FrequencyRegulationEnum> GetRfidRegulationsByCountry(string countryIso3166Code)
        {
            // The country table is rebuilt on every call, then List.FindAll keeps each row whose
            // code equals the argument exactly. String == is ordinal and case-sensitive, so "jp"
            // matches nothing while "JP" returns two values. An unknown code gives an empty list
            // rather than null. Results follow insertion order, and repeated rows produce repeated
            // values. ToList materializes the result, so it does not change later.
            return CountryRegulationCombinations
                .FindAll(item => item.CountryIso3166 == countryIso3166Code)
                .Select(item => item.FrequencyRegulation)
                .ToList();
        }
    }
}
