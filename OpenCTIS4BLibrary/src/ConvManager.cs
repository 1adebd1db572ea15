/*
 * Connects to the running Lync/S4B client and drives audio calls through it, keeping its own list
 * of managed conversations that carry a call state and a call URI. ConnectToS4B must succeed
 * first: it stores the client, the user name and the subscriptions to conversation add and remove
 * events, which every later call relies on. An outgoing call runs as a chain. MakeCall registers a
 * pending entry and asks the SDK for a conversation, ConversationAdded claims that entry and adds
 * the contact, ParticipantAdded starts the audio connect, and Modality_StateChanged moves the
 * entry's CallState. Answer, hold, drop and transfer start asynchronous SDK operations, each
 * tagged by name so that ModalityCallback can call the matching End method.
 */
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Conversation.AudioVideo;


using System;
using System.Reflection;
using System.Collections.Generic;
using log4net;

namespace OpenCTIS4BLibrary {

  /// <summary>
  /// Each instance owns one SDK client reference and one managed conversation list. SDK event
  /// handlers and the public call control methods read and change the same list entries.
  /// </summary>
  public class ConvManager {

    #region Members
    /// <summary>
    /// One static logger shared by all instances, named after the declaring type.
    /// </summary>
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    // Public Members: #################################################################################

    /// <summary>
    /// The Lync Client Object that manages your participation in a Lync Conversation.
    /// </summary>
    public LyncClient lyncClient;

    //---------------------------------------------------------------------
    bool bIsConnected = false;
    /// <summary>
    /// check if the CWS is connected to S4B
    /// </summary>
    public bool IsConnected {
      get { return bIsConnected; }
      set { bIsConnected = value; }
    }
    //---------------------------------------------------------------------
    /// <summary>
    /// The user's name
    /// </summary>
    public string UserName {
      get { return sUserName; }
      set { sUserName = value; }
    }

    // Private Members: #################################################################################
    MngdConvs  managedConversations = new MngdConvs();
    /// <summary>
    /// Stays empty until ConnectToS4B succeeds. MakeCall's self-call check and GetCallInfos read
    /// it.
    /// </summary>
    String sUserName = "";
    #endregion


    #region Operations

    /// <summary>
    /// Constructor
    /// </summary>
    public ConvManager() {
      log.Info("ConvManager has been started...");
    }

    /// <summary>
    /// Connects to S4B
    /// </summary>
    /// <returns>true if connection could be made, false in any other case</returns>
    public bool ConnectToS4B() {
      // Stays false when GetClient returns null without throwing, so no handlers are attached in
      // that case.
      bool result = false;
      try {
          // Any exception from getting the client, subscribing or reading the sign-in name ends in
          // the catch, and the method returns false.
          this.lyncClient = LyncClient.GetClient();
          if (this.lyncClient != null) {
            this.IsConnected = true;
            result = true;
            // Calling ConnectToS4B again adds these handlers a second time, so each add or remove
            // event would then run the handlers twice.
            this.lyncClient.ConversationManager.ConversationAdded += new EventHandler<ConversationManagerEventArgs>(this.ConvManager_ConversationAdded);
            this.lyncClient.ConversationManager.ConversationRemoved += new EventHandler<ConversationManagerEventArgs>(this.ConvManager_ConversationRemoved);
            // The sign-in name is what MakeCall compares against to detect a call to oneself.
            UserName = this.lyncClient.SignInConfiguration.UserName;
            log.Debug($"S4B connected as {UserName}");
          } 
      } catch (Exception e) {
        log.Error("Connection to S4B failed.", e);
        result = false;
      }
      return result;
    }

    #region Conversation Management and Eventhandlers
    
    /// <summary>
    /// New Conversation has been added to Lync conversation Manager
    /// </summary>
    /// <param name="e"></param>
    internal void ConvManager_ConversationAdded(Object sender, ConversationManagerEventArgs e) {
      // A null conversation is only logged. Nothing is subscribed or recorded for it.
      if (e.Conversation != null) {
        ConvHelper.logConversation(e.Conversation, "Added Conversation");
        // Every state that gets recorded (Inactive, Active, Parked) first subscribes to AV
        // modality and conversation state changes, so that later events can update the entry.
        switch ((int)e.Conversation.State) {
          case (int)ConversationState.Inactive:
            log.Debug("Look out for ModalityState changes of this new inactive Conversation.");
            e.Conversation.Modalities[ModalityTypes.AudioVideo].ModalityStateChanged += new EventHandler<ModalityStateChangedEventArgs>(this.Modality_StateChanged);
            e.Conversation.StateChanged += new EventHandler<ConversationStateChangedEventArgs>(this.Conversation_StateChanged);
            // A new inactive conversation whose AV modality is still Disconnected is taken to be
            // the conversation MakeCall just requested.
            if (e.Conversation.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Disconnected) {
              log.Debug("Inactive Conversation is in AVState Disconnected --> Initiated Call - Add the Participant");
              if (e.Conversation.CanInvoke(ConversationAction.AddParticipant)) {
                // Fetches the pending entry that MakeCall registered before calling
                // AddConversation. If it is null, the conversation is only logged and stays
                // unmanaged.
                MngdConv mc = this.managedConversations.getInitConversation();
                if (mc != null) {
                  // Binds the SDK conversation to the pending entry and marks it RINGING before
                  // any participant is added. Later modality events then find it in a live state.
                  mc.Conversation = e.Conversation;
                  mc.CallState = S4BConst.CALLSTATE_RINGING;
                  // Subscribes before AddParticipant so that the handler sees the participant join
                  // and can start the audio connect.
                  e.Conversation.ParticipantAdded += new EventHandler<ParticipantCollectionChangedEventArgs>(this.Conversation_ParticipantAdded);
                  // Resolves the URI stored on the pending entry. If no contact is found, nothing
                  // is added and the entry stays RINGING with no remote party.
                  Contact participantContact = this.lyncClient.ContactManager.GetContactByUri(mc.CallURI);
                  if (participantContact != null) {
                    e.Conversation.AddParticipant(participantContact);
                  } else {
                    log.Warn("Can not get Contact!");
                  }
                } else {
                  log.Error("Can not find an expected Managed Conversation in CallState INIT_CALL");
                }
              } else {
                log.Debug("Can not invoke the AddPartipiciant! Add an empty conv...");
                // The pending entry is not claimed on this path. The conversation is added as a
                // separate outgoing entry, with its Subject property as text.
                managedConversations.AddConversation(e.Conversation, (string)e.Conversation.Properties[ConversationProperty.Subject], S4BConst.CALLDIRECTION_OUTGOING);
              }
            } else {
                log.Warn("Inactive Conversation is in AVState not Disconnected?!");
                // The same fallback as above: a new outgoing entry, with no contact added and no
                // pending entry bound.
                managedConversations.AddConversation(e.Conversation, (string)e.Conversation.Properties[ConversationProperty.Subject], S4BConst.CALLDIRECTION_OUTGOING);
            }
            break;
          // A conversation that is already active when it is added was not started by MakeCall
          // here, so it is recorded as incoming.
          case (int)ConversationState.Active:
            log.Debug("Look out for Status changes of this new active Conversation.");
            e.Conversation.Modalities[ModalityTypes.AudioVideo].ModalityStateChanged += new EventHandler<ModalityStateChangedEventArgs>(this.Modality_StateChanged);
            e.Conversation.StateChanged += new EventHandler<ConversationStateChangedEventArgs>(this.Conversation_StateChanged);

            // The cast accepts a null Subject. A Subject of any other type would throw
            // InvalidCastException out of this handler.
            managedConversations.AddConversation(e.Conversation, (string)e.Conversation.Properties[ConversationProperty.Subject], S4BConst.CALLDIRECTION_INCOMING);

            break;
          case (int)ConversationState.Parked:
            log.Warn("New Conversation is unexpectedly in state PARKED!");
            log.Debug("Look out for Status changes of this new parked Conversation.");
            e.Conversation.Modalities[ModalityTypes.AudioVideo].ModalityStateChanged += new EventHandler<ModalityStateChangedEventArgs>(this.Modality_StateChanged);
            e.Conversation.StateChanged += new EventHandler<ConversationStateChangedEventArgs>(this.Conversation_StateChanged);
            // Parked conversations are still managed, but the direction is left as NOTSET.
            managedConversations.AddConversation(e.Conversation, (string)e.Conversation.Properties[ConversationProperty.Subject], S4BConst.CALLDIRECTION_NOTSET);
            break;
          // Terminated and Invalid conversations get no subscriptions and no entry, so no later
          // events for them are tracked.
          case (int)ConversationState.Terminated:
            log.Warn("New Conversation is unexpectedly in state TERMINATED!");
            break;
          case (int)ConversationState.Invalid:
            log.Warn("New Conversation is unexpectedly in state INVALID!");
            break;
          default:
            log.Warn("New Conversation is unexpectedly in an unknown state " + ConvHelper.PropAsString(e.Conversation.State));
            break;
        }
      } else {
        log.Error("Internal Error: A new Conversation without object is signalled!");
      }
    }
    
    /// <summary>
    /// New Participant has been added to the Lync conversation
    /// </summary>
    internal void Conversation_ParticipantAdded(Object sender, ParticipantCollectionChangedEventArgs e) {
      // Only a remote participant starts the connect. The event for the local user joining is only
      // logged.
      if (!e.Participant.IsSelf) {
        // The managed id is used here only for log output.
        string mngdId = managedConversations.getMngdConvId((Conversation)sender);
        log.Debug($"PartipiciantAdded Event for MngdConv {mngdId}");

        // If the AV modality cannot be connected now, the call is left unconnected and only a
        // warning is logged.
        if (((Conversation)sender).Modalities[ModalityTypes.AudioVideo].CanInvoke(ModalityAction.Connect)) {
          // Index 0 holds the modality and index 1 the operation tag. ModalityCallback reads both
          // to choose EndConnect.
          object[] asyncState = { ((Conversation)sender).Modalities[ModalityTypes.AudioVideo], "CONNECT" };
          try {
            log.Debug($"BeginConnect for MngdConv {mngdId }...");

            ((Conversation)sender).Modalities[ModalityTypes.AudioVideo].BeginConnect(this.ModalityCallback, asyncState);
          } catch (Exception ex) {
            // Any failure from BeginConnect is rethrown as a plain Exception that carries only the
            // original message. It leaves this event handler.
            throw new Exception("Lync Platform Exception on BeginConnect: " + ex.Message);
          }
        } else {
          log.Warn("At PartipiciantAdded Event CONNECT can not be invoked.");
        }
      } else {
        log.Debug("At PartipiciantAdded Event the added Participant would be me.");
      }
    }
    
    /// <summary>
    /// Conversation State has changed
    /// </summary>
    internal void Conversation_StateChanged(Object sender, ConversationStateChangedEventArgs e) {
      // Conversation state changes never change CallState. They only log and may fill in the call
      // URI.
      MngdConv mc =  managedConversations.getMngdConvOf((Conversation)sender);
      if (mc != null) {
        log.Debug($"State of Mngd Conv { mc.id} has been changed from { e.OldState.ToString()} to { e.NewState.ToString()}. StatusCode is {e.StatusCode.ToString()}");
        string uriinConv = ConvHelper.getURIFromConv((Conversation)sender);
        log.Debug($"  Managed URI is {mc.CallURI}, Number in Conv is {uriinConv}");
        // The URI is taken from the conversation only while CallURI is empty. A URI already set,
        // as on an outgoing entry, is kept.
        if (string.IsNullOrEmpty(mc.CallURI)) {
          mc.CallURI = uriinConv;
        }

      } else {
        log.Debug($"Conversation could not be found in Management. Its State has been changed from { e.OldState.ToString()} to { e.NewState.ToString()}. StatusCode is {e.StatusCode.ToString()}");
      }
    }
    
    /// <summary>
    /// Modality State has changed
    /// </summary>
    internal void Modality_StateChanged(Object sender, ModalityStateChangedEventArgs e) {
        // Stays empty unless a managed entry is found. It is passed to logAll at the end, which
        // runs on every path.
        string stateinfo = "";
      // A sender that is not an AVModality becomes null and falls to the warning branch.
      AVModality avm = sender as AVModality;
      if (avm != null) {
        MngdConv mc = this.managedConversations.getMngdConvOf(avm.Conversation);
        if (mc != null) {
          stateinfo = $"after Modality state changed from {e.OldState.ToString()} to {e.NewState.ToString()}";
          log.Debug($"At Mngd Conv {mc.id} the AV ModalityState changed from {e.OldState.ToString()} to {e.NewState.ToString()}. StatusCode is {e.StatusCode.ToString()}");
          string uriinConv = ConvHelper.getURIFromConv(avm.Conversation);
          log.Debug($"  Managed URI is {mc.CallURI}, Number in Conv is {uriinConv}");
          // Fills an empty CallURI from the conversation, the same rule as in
          // Conversation_StateChanged.
          if (string.IsNullOrEmpty(mc.CallURI)) {
            mc.CallURI = uriinConv;
          }
          // Maps the new AV state onto the entry's CallState. States that are only logged leave
          // CallState unchanged.
          switch ((int)e.NewState) {
              case (int)ModalityState.Invalid: // ----------------------------------------------------------------------
                log.Warn("Unhandled ModalityState Transferring!");
                break;
              case (int)ModalityState.Disconnected: // --------------------------------------------------------------------
                // CALLSTATE_TERMINATED is terminal: no modality event moves a conversation out of
                // it; TERMINATED means removed and HUNGUP disconnected. A Disconnected event moves
                // any live state to HUNGUP.
                switch (mc.CallState) {
                  case S4BConst.CALLSTATE_IDLE:
                  case S4BConst.CALLSTATE_INIT_CALL:
                  case S4BConst.CALLSTATE_RINGING:
                  case S4BConst.CALLSTATE_ACTIVE:
                  case S4BConst.CALLSTATE_ONHOLD:
                    // Example: an ACTIVE entry receives Disconnected and becomes HUNGUP. A second
                    // Disconnected on HUNGUP changes nothing.
                    mc.CallState = S4BConst.CALLSTATE_HUNGUP;
                    break;
                  case S4BConst.CALLSTATE_HUNGUP:
                  case S4BConst.CALLSTATE_TERMINATED:
                    break;
                  default:
                    // An unknown CallState is logged and left as it is.
                    log.Error($"There is an unknown State { mc.CallState} in mngd Conv {mc.id}");
                    break;
                }
                break;
              case (int)ModalityState.Connecting: // ----------------------------------------------------------------------
              case (int)ModalityState.Notified:
                // A Connecting or Notified event sets RINGING even from HUNGUP, so a disconnected
                // conversation that rings again becomes live again.
                switch (mc.CallState) {
                  case S4BConst.CALLSTATE_IDLE:
                  case S4BConst.CALLSTATE_INIT_CALL:
                  case S4BConst.CALLSTATE_ACTIVE:
                  case S4BConst.CALLSTATE_ONHOLD:
                  case S4BConst.CALLSTATE_HUNGUP:
                    mc.CallState = S4BConst.CALLSTATE_RINGING;
                    break;
                  case S4BConst.CALLSTATE_RINGING:
                  case S4BConst.CALLSTATE_TERMINATED:
                    break;
                  default:
                    log.Error($"There is an unknown State { mc.CallState} in mngd Conv {mc.id}");
                    break;
                }
                break;
              case (int)ModalityState.Joining: // ----------------------------------------------------------------------
                log.Warn("Unhandled ModalityState Joining!");
                break;
              case (int)ModalityState.ConnectingToCaller: // ----------------------------------------------------------
                log.Warn("Unhandled ModalityState ConnectingToCaller!");
                break;
              // Connected makes any live state ACTIVE. Example: an ONHOLD entry receives Connected
              // and becomes ACTIVE. TERMINATED stays.
              case (int)ModalityState.Connected: // --------------------------------------------------------------------
                switch (mc.CallState) {
                  case S4BConst.CALLSTATE_IDLE:
                  case S4BConst.CALLSTATE_INIT_CALL:
                  case S4BConst.CALLSTATE_RINGING:
                  case S4BConst.CALLSTATE_ONHOLD:
                  case S4BConst.CALLSTATE_HUNGUP:
                    mc.CallState = S4BConst.CALLSTATE_ACTIVE;
                    break;
                  case S4BConst.CALLSTATE_ACTIVE:
                  case S4BConst.CALLSTATE_TERMINATED:
                    break;
                  default:
                    log.Error($"There is an unknown State { mc.CallState} in mngd Conv {mc.id}");
                    break;
                }
                break;
              case (int)ModalityState.Suspended: // --------------------------------------------------------------------
                log.Warn("Unhandled ModalityState Suspended!");
                break;
              // OnHold makes any live state ONHOLD, including HUNGUP. A TERMINATED entry is left
              // as it is.
              case (int)ModalityState.OnHold: // -------------------------------------------------------------------------
                switch (mc.CallState) {
                  case S4BConst.CALLSTATE_IDLE:
                  case S4BConst.CALLSTATE_INIT_CALL:
                  case S4BConst.CALLSTATE_RINGING:
                  case S4BConst.CALLSTATE_ACTIVE:
                  case S4BConst.CALLSTATE_HUNGUP:
                    mc.CallState = S4BConst.CALLSTATE_ONHOLD;
                    break;
                  case S4BConst.CALLSTATE_ONHOLD:
                  case S4BConst.CALLSTATE_TERMINATED:
                    break;
                  default:
                    log.Error($"There is an unknown State { mc.CallState} in mngd Conv {mc.id}");
                    break;
                }
                break;
              case (int)ModalityState.Forwarding: // -------------------------------------------------------------------
                log.Warn("Unhandled ModalityState Forwarding!");
                break;
              case (int)ModalityState.Transferring: // ---------------------------------------------------------------
                log.Warn("Unhandled ModalityState Transferring!");
                break;
              default:
                log.Warn("Unhandled unknown ModalityState " + e.NewState.ToString() );
                break;
            }
        } else {
          log.Debug($"Conversation could not be found in Management. The AV ModalityState changed from { e.OldState.ToString()} to { e.NewState.ToString()}. StatusCode is {e.StatusCode.ToString()}");
        }
      } else {
        log.Warn($"Av Modality is empty! The AV ModalityState changed from { e.OldState.ToString()} to { e.NewState.ToString()}. StatusCode is {e.StatusCode.ToString()}");
      }
      // Logs the whole managed list after every modality event, including events for unmanaged
      // conversations and for a null sender.
      managedConversations.logAll(stateinfo);
    }
    
    /// <summary>
    /// Conversation has been removed from Lync conversation Manager
    /// </summary>
    internal void ConvManager_ConversationRemoved(Object sender, ConversationManagerEventArgs e) {
      log.Debug("Callback ConversationRemoved...");
      // The lookup has to happen here, while the entry is still bound to this SDK conversation.
      MngdConv mc = this.managedConversations.getMngdConvOf(e.Conversation);
      if (mc != null) {
        log.Debug($"Managed Conversation {mc.id} should be removed.");
        // The entry is not dropped from the managed list here. It is marked TERMINATED with a
        // removal time and detached from the SDK conversation, which cannot be used after removal.
        mc.CallState = S4BConst.CALLSTATE_TERMINATED;
        mc.RemovedAt = DateTime.Now;
        // The duration is measured from the entry's creation time until the removal.
        TimeSpan span = DateTime.Now.Subtract(mc.ConversationCreated);
        log.Debug($"Managed Conversation {mc.id} lasted {span} seconds");
        mc.Conversation = null;
      } else {
        log.Warn("Conversation to be removed can not be found in ActiveConversations!");
      }
    }

    /// <summary>
    /// Runs when an asynchronous SDK operation started by this class completes. It has to call the
    /// matching End method, which finishes the operation and raises any failure it had.
    /// </summary>
    private void ModalityCallback(IAsyncResult ar) {
      log.Debug("ModalityCallback...");
      // This is the object array the caller built: index 0 is the AV modality, index 1 is the
      // operation tag.
      object[] asyncState = (object[])ar.AsyncState;
      try {
        // If the result is not completed, only a log line is written and no End method is called.
        if (ar.IsCompleted) {
          if (asyncState[0] != null) {
            // Index 0 is cast to AVModality. The managed entry is looked up only for the log text.
            MngdConv mc = managedConversations.getMngdConvOf(((AVModality)asyncState[0]).Conversation);
            if (mc != null) {
              log.Debug($"Processing {asyncState[1].ToString()} callback for {mc.id}...");
            } else {
              log.Debug($"Processing {asyncState[1].ToString()} callback for unmanaged conversation...");
            }
            // Tags are compared as exact strings. A tag that matches none of them leaves the
            // operation without an End call.
            if (asyncState[1].ToString() == "RETRIEVE") {
              ((AVModality)asyncState[0]).EndRetrieve(ar);
            }
            if (asyncState[1].ToString() == "HOLD") {
              ((AVModality)asyncState[0]).EndHold(ar);
            }
            if (asyncState[1].ToString() == "CONNECT") {
              ((AVModality)asyncState[0]).EndConnect(ar);
            }
            if (asyncState[1].ToString() == "DISCONNECT") {
              ((AVModality)asyncState[0]).EndDisconnect(ar);
            }
            if (asyncState[1].ToString() == "FORWARD") {
              ((AVModality)asyncState[0]).EndForward(ar);
            }
            if (asyncState[1].ToString() == "TRANSFER") {
              ((AVModality)asyncState[0]).EndTransfer(ar);
            }
          } else {
            log.Error("The Call is empty!");
          }
        } else {
          log.Debug($"The Call did not complete: {asyncState[1].ToString()}");
        }
      } catch (LyncClientException lce) {
        log.Error("ModalityCallback failed", lce);
      }
    }

    #endregion

    #region Call Control

    /// <summary>
    /// This function makes a new call (Conversation)
    /// </summary>
    /// <param name="uri"></param>
    /// <returns>its CallControlResonse</returns>
    public int MakeCall(string uri) {
      // Every path below overwrites this value with an OK, warning or error code.
      int result = S4BConst.ERROR_UNHANDLED;
      try {
        // A null or empty uri returns WARN_NO_NUMBER without touching the client.
        if (!string.IsNullOrEmpty(uri)) {
          log.Info($"MakeCall to {uri}...");
          // The converted form is used only for the self-call check. The duplicate check and the
          // pending entry both use the raw uri.
          string phoneresource = ConvHelper.FitAsS4BURI(uri);
          bool isItMe = false;
          try {
            // Compares the target contact with the contact for the signed-in name. If the lookup
            // fails, it is logged and the call goes ahead as not-self.
            Contact contact = this.lyncClient.ContactManager.GetContactByUri(phoneresource);
            isItMe = (contact != null && contact == this.lyncClient.ContactManager.GetContactByUri(UserName));
          } catch (Exception ex) {
            log.Warn("Detecting a self referencing call failed.",ex );
          }
          if (isItMe) {
            log.Warn($"It seems that you want to call yourself ({phoneresource} --> {UserName}). MakeCall is ignored!");
            result = S4BConst.ERROR_CANNOT_CALL_MYSELF;
          } else {
            //Check if you are having am open Conversation with this Contact, if not, create the new conversation
            if (managedConversations.existsActiveConversationTo(uri)) {
              log.Warn($"There already exists an active Conversation to {uri}. MakeCall will be ignored.");
              result = S4BConst.WARN_ACTIVECONV_ALREADY_EXISTS;
            } else {
              MngdConv mngdConv = null;
              try {
                // The pending entry must exist before AddConversation, because the
                // ConversationAdded handler may run at once and looks it up. If AddConversation
                // throws, the entry is removed so a later conversation cannot claim it. The
                // rethrow ends in the outer catch as ERROR_MAKECALL_FAILED.
                mngdConv = this.managedConversations.initiateConversationTo(uri);
                // OK only means the SDK accepted the request. Ringing and connecting happen later
                // through ConversationAdded, ParticipantAdded and ConnectToS4B's handlers.
                lyncClient.ConversationManager.AddConversation();
                result = S4BConst.OK;
              } catch (Exception) {
                if (mngdConv != null) {
                  this.managedConversations.RemoveMngdConv(mngdConv);
                }
                throw;
              }
            }
          }
        } else {
          log.Warn($"MakeCall to nothing will be ignored.");
          result = S4BConst.WARN_NO_NUMBER;
        }
      }
      catch (Exception e) {
        // Example: if ConnectToS4B never succeeded, lyncClient is null. The self-check fails and
        // is logged, AddConversation then throws, the pending entry is removed, and the result is
        // ERROR_MAKECALL_FAILED.
        log.Error("Error at MakeCall for " + uri, e);
        result = S4BConst.ERROR_MAKECALL_FAILED;
      }
      return result;
    }

    /// <summary>
    /// Answers a call (or first call)
    /// </summary>
    /// <param name="callid">if empty answers the first call, else the indicated</param>
    /// <returns></returns>
    public int AnswerCall(string callid) {
      log.Info($"AnswerCall '{callid}'...");
      int result = S4BConst.ERROR_UNHANDLED;
      MngdConv mc = null;
      // An empty id lets the managed list choose the call to answer. Otherwise the entry is looked
      // up by its id.
      if (string.IsNullOrEmpty(callid)) {
        mc = this.managedConversations.getFirstToAnswer();
      } else {
        log.Debug($"Answering Call {callid}...");
        mc = this.managedConversations.getById(callid);
      }
      if (mc != null) {
        // The Call is there:
        //1. Check if the call is on hold, if, do also "retrieve"
        Modality avModality = mc.Conversation.Modalities[ModalityTypes.AudioVideo];
        if (avModality != null) {
          // An entry that must be retrieved gets an asynchronous BeginRetrieve. Otherwise the
          // synchronous Accept is used.
          if (mc.HasCallToBeRetrieved()) {
            log.Debug("Call is on-hold and has to be retrieved.");
            object[] asyncState = { mc.Conversation.Modalities[ModalityTypes.AudioVideo], "RETRIEVE" };
            try {
              avModality.BeginRetrieve(this.ModalityCallback, asyncState);
              // OK means the retrieve has started. It is finished in ModalityCallback under the
              // tag RETRIEVE.
              result = S4BConst.OK;
            } catch (Exception e) {
              log.Error($"Retrieving call {callid} failed.", e);
              result = S4BConst.ERROR_RETRIEVE_FAILED;
            }
          } else {
            //Answer the call
            try {
              // CallState is not set here. It becomes ACTIVE when the Connected modality event
              // arrives.
              avModality.Accept();
              result = S4BConst.OK;
            } catch (Exception e) {
              log.Error($"Answering call {callid} failed.",e);
              result = S4BConst.ERROR_ANSWER_FAILED;
            }
          }
        } else {
          log.Warn($"Mananged Conv {callid} has no AV Call to be answered.");
          result = S4BConst.ERROR_CALL_DOES_NOT_EXIST;
        }
      } else {
        log.Warn($"Mananged Conv {callid} can not be found and answered");
        result = S4BConst.ERROR_CONV_DOES_NOT_EXIST;
      }
      return result;
    }

    /// <summary>
    /// Holds a call (or first call)
    /// </summary>
    /// <param name="callid">if empty holds the first call, else the indicated</param>
    /// <returns></returns>
    public int HoldCall(string callid) {
      log.Info($"HoldCall '{callid}'...");
      int result = S4BConst.ERROR_UNHANDLED;
      MngdConv mc = null;
      if (string.IsNullOrEmpty(callid)) {
        // An empty id lets the managed list choose the call to hold, the same as in AnswerCall.
        mc = this.managedConversations.getFirstToHold();
      } else {
        log.Debug($"Holding Call {callid}...");
        mc = this.managedConversations.getById(callid);
      }

      if (mc != null) {
        // The Call / Conversation / Modality is there:
        object[] asyncState = { mc.Conversation.Modalities[ModalityTypes.AudioVideo], "HOLD" };
        if (mc.Conversation.Modalities[ModalityTypes.AudioVideo] != null) {
          try {
            // OK only means the hold started. ModalityCallback ends it under HOLD, and CallState
            // becomes ONHOLD only when the OnHold modality event arrives.
            mc.Conversation.Modalities[ModalityTypes.AudioVideo].BeginHold(this.ModalityCallback, asyncState);
            result = S4BConst.OK;
          } catch (Exception e) {
            log.Error($"Holding call {callid} failed.",e);
            result = S4BConst.ERROR_HOLD_FAILED;
          }
        } else {
          log.Warn($"Mananged Conv {callid} has no AV Call to be hold.");
          result = S4BConst.ERROR_CALL_DOES_NOT_EXIST;
        }
      } else {
        log.Warn($"Mananged Conv {callid} can not be found and hold");
        result = S4BConst.ERROR_CONV_DOES_NOT_EXIST;
      }
      return result;
    }

    /// <summary>
    /// drops a call (or first call)
    /// </summary>
    /// <param name="callid">if empty drops the first call, else the indicated</param>
    /// <returns></returns>
    public int DropCall(string callid) {
      log.Info($"DropCall '{callid}'...");
      int result = S4BConst.ERROR_UNHANDLED;
      MngdConv mc = null;
      if (string.IsNullOrEmpty(callid)) {
        // An empty id lets the managed list choose the call to drop.
        mc = this.managedConversations.getFirstToDrop();
      } else {
        log.Debug($"Dropping Call {callid}...");
        mc = this.managedConversations.getById(callid);
      }

      if (mc != null) {
        // The Call / Conversation / Modality is there:
        object[] asyncState = { mc.Conversation.Modalities[ModalityTypes.AudioVideo], "DISCONNECT" };
        if (mc.Conversation.Modalities[ModalityTypes.AudioVideo] != null) {
          try {
            // Disconnects with no reason given. The Disconnected modality event later sets HUNGUP,
            // and removal of the conversation sets TERMINATED.
            mc.Conversation.Modalities[ModalityTypes.AudioVideo].BeginDisconnect(ModalityDisconnectReason.None, this.ModalityCallback, asyncState);
            result = S4BConst.OK;
          }
          catch (Exception e) {
            log.Error($"Dropping call {callid} failed.",e);
            result = S4BConst.ERROR_DROP_FAILED;
          }
        } else {
          log.Warn($"Mananged Conv {callid} has no AV Call to be dropped.");
          result = S4BConst.ERROR_CALL_DOES_NOT_EXIST;
        }
      } else {
        log.Warn($"Mananged Conv {callid} can not be found and dropped");
        result = S4BConst.ERROR_CONV_DOES_NOT_EXIST;
      }
      return result;
    }

    /// <summary>
    /// Transfers a call 
    /// </summary>
    /// <param name="callid">CallId if for example received by CALL_INFORMATION message</param>
    /// <param name="tel">telefon number to that one should be transferred!</param>
    /// <returns></returns>
    public int TransferCall(string callid, string tel) {
      log.Info($"TransferCall '{callid}' to {tel}...");
      int result = S4BConst.ERROR_UNHANDLED;
      MngdConv mc = null; 
      if (string.IsNullOrEmpty(callid)) {
        // An empty id lets the managed list choose the call to transfer.
        mc = this.managedConversations.getFirstToTransfer();
      } else {
        log.Debug($"Transfer Call {callid}...");
        mc = this.managedConversations.getById(callid);
      }

      if (mc != null) {
        // The Call / Conversation / Modality is there:
        if (mc.Conversation.Modalities[ModalityTypes.AudioVideo] != null) {
          // The tag TRANSFER makes ModalityCallback call EndTransfer on the same modality.
          object[] asyncState = { mc.Conversation.Modalities[ModalityTypes.AudioVideo], "TRANSFER"};
          try {
            ((AVModality)mc.Conversation.Modalities[ModalityTypes.AudioVideo]).BeginTransfer(this.lyncClient.ContactManager.GetContactByUri(tel), this.ModalityCallback, asyncState);
            result = S4BConst.OK;
          } catch (Exception e) {
            log.Error($"Transferring call {callid} failed.",e);
            result = S4BConst.ERROR_RETRIEVE_FAILED;
          }
        } else {
          log.Warn($"Mananged Conv {callid} has no AV Call to be transferred.");
          result = S4BConst.ERROR_CALL_DOES_NOT_EXIST;
        }
      } else {
        log.Warn($"Mananged Conv {callid} can not be found and transferred");
        result = S4BConst.ERROR_CONV_DOES_NOT_EXIST;
      }
      return result;
    }

    /// <summary>
    /// Returns the list of PNs of all call partners (that are not me)
    /// </summary>
    /// <returns></returns>
    public List<CallInfo> GetCallInfos () {
      // UserName is empty until ConnectToS4B succeeds, so before that the list gets an empty name.
      return this.managedConversations.getCallInfos(UserName);
    }
    #endregion

    #region SetAvailability

    /// <summary>
    /// Sets the Availability in Lync
    /// </summary>
    /// <param name="availcodeStr"></param>
    /// <returns></returns>
    public int SetAvailability(string availcodeStr) {
      int result = S4BConst.ERROR_UNHANDLED;
      try {
          int availcode;
          // TryParse accepts an optional sign and surrounding whitespace: " 42" gives 42. "away"
          // returns ERROR_INVALID_AVAILABILITY and never calls the SDK.
          if (Int32.TryParse(availcodeStr, out availcode)) {
          log.Debug(string.Format("Setting the availability code {0}...", availcode));
          Dictionary<PublishableContactInformationType, object> newAvailDict =
                                                                 new Dictionary<PublishableContactInformationType, object>();
          // Only the availability entry is published. No other contact information is changed.
          newAvailDict.Add(PublishableContactInformationType.Availability, availcode);
          try {
            // The publish is asynchronous and the lambda ends it. OK only means the request was
            // sent, and a failure inside the End call is not reflected in the result.
            this.lyncClient.Self.BeginPublishContactInformation(newAvailDict,
                (ar) => { this.lyncClient.Self.EndPublishContactInformation(ar); }, null);
            result = S4BConst.OK;
          } catch (System.Runtime.InteropServices.COMException COMexc) {
            log.Error(string.Format("COM exception at SetAvailability({0})",availcodeStr),COMexc);
            // The exception is logged here, rethrown, logged again by the outer catch, and turned
            // into ERROR_SETAVAILABILITY_FAILED.
            throw;
          } catch (ArgumentException ArgExc) {
            log.Error(string.Format("Argument exception at SetAvailability({0})", availcodeStr), ArgExc);
            throw;
          }
        } else {
          log.Error(string.Format("The availability-code {0} is not a valid number and can not be used!", availcodeStr));
          result = S4BConst.ERROR_INVALID_AVAILABILITY;
        }
      } catch (Exception e) {
        log.Error(string.Format("Error setting the availability to {0}", availcodeStr), e);
        result = S4BConst.ERROR_SETAVAILABILITY_FAILED;
      }
      return result;
    }

    #endregion

    #endregion

  }
}
