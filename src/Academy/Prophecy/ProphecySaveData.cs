/*
 * Stores a list of prediction post parameters in an encrypted file under the configured save-data
 * path. Save and Load both take the AES key and IV from the first and second 16-character slices
 * of GameConfig.ResourceKey, so that key must be at least 32 characters long. Save writes the
 * object as JSON, and Load decrypts and parses it back. Both return quietly on failure.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

namespace Academy.Prophecy{
  public class ProphecySaveData
  {
    /// <summary>
    /// Each entry is one prediction answer; Remove drops entries by prediction id and answer id.
    /// </summary>
    public List<API.PredictionPredictAPI.PostParam> data_ = new List<API.PredictionPredictAPI.PostParam>();

    /// <summary>
    /// Computed once, when the type is first used.
    /// </summary>
    private static string file_path_ = Path.Combine( CRI.BindModule.saveDataTargetPath, "ProphecyData");

    public static void Save( ProphecySaveData save_data )
    {
      try{
        using( var  secured_file = new Encryption.SecureFile()) {
          var key = GameConfig.ResourceKey.Substring(0, 16);
          var iv = GameConfig.ResourceKey.Substring(16, 16);
          var encryption = new Encryption.AES();
          encryption.SetAesKey( key, iv );
          secured_file.SetJson( save_data );
          secured_file.Save( file_path_, encryption, false );
        }
      }catch{
        // Any exception is swallowed after this warning, so callers get no sign that saving
        // failed.
        Debug.LogWarning("faild save data.");
      }
    }
 
    public static ProphecySaveData Load()
    {
      try{
        using( var  secured_file = new Encryption.SecureFile()) {
          var key = GameConfig.ResourceKey.Substring(0, 16);
          var iv = GameConfig.ResourceKey.Substring(16, 16);
          var encryption = new Encryption.AES();
          encryption.SetAesKey( key, iv );
          byte[] bytes;
          secured_file.Load( file_path_, encryption, out bytes );
          // A null byte array means nothing was read. Callers then receive null, just as they do
          // on an exception.
          if( bytes == null ){
            Debug.LogWarning("faild load data." );
            return null;
          }
          return( secured_file.GetJson<ProphecySaveData>());
        }
      }catch( Exception e){
        Debug.LogException(e);
        return null;
      }
    }

    public static void Delete()
    {
      // A missing file is not treated as an error.
      if(  File.Exists( file_path_  ) == false ){
        return;
      }
      File.Delete( file_path_ );
    }

    public void Remove( int predictionId, int answerId )
    {
      // Removes every matching entry, so duplicates of the same pair all go.
      data_.RemoveAll( (a)=>{ return( a.predictionId == predictionId && a.answerId == answerId );});
    }

  }

}
