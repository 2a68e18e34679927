// The names of the ids in Resources/AppIDs, the settings file that AppIDs reads.
public enum ValidAppIDs
{
	AndroidPublicKey,
	GCNET_MIN_ID,
	FacebookID,
	TwitterConsumerKey,
	TwitterConsumerSecret,
	TapjoyID,
	TapjoySecretKey
}
