/*
 * Fills a label at start with a fixed Japanese commercial-transactions legal notice. The store
 * operator name for the current platform goes into the payment line; on any other platform, such
 * as the editor, that name is left empty.
 */
using UnityEngine;

public class SwitchSpecify : MonoBehaviour {

	public UILabel specifyLabel;

	// Use this for initialization
	void Start () {
		string distributor = string.Empty;
		//	発行者ページ
	
		//	Android向けの場合 
		if(Application.platform == RuntimePlatform.Android){
			//GooglePlay
			distributor = "Google Inc.";
		}
		//	iPhone向けの場合 
		else if(Application.platform == RuntimePlatform.IPhonePlayer){
			//Apple Store
			distributor = "Apple Inc.";
		}

		specifyLabel.text 
			= "「特定商取引法に基づく表記」\n\n" +
			"発行事業者：株式会社プラスプラス\n" + 
			"所在地：〒000-0000 東京都見本区例町1丁目1－1－1F\n" + 
			"電話番号：000-000-0000\n" + 
			"運営責任者：山田太郎\n" + 
			"サービス名称：WEBシステム開発、スマートフォン向けアプリ開発、電子書籍制作など\n" + 
			"販売価格：商品毎に販売価格を記載\n" + 
			"商品代金以外に必要な料金：インターネット接続料金、通信料金\n" + 
			"代金支払い方法：" + distributor + "その他決済代行会社が提供するお支払方法に基づきます。\n" + 
			"引き渡し時期：購入手続き完了後、商品を即時引き渡し";
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
